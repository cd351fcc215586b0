/*
 * Static helpers for a Unity game: scene lookup and layer changes, string, path and hash
 * utilities, encrypted PlayerPrefs access, and an immediate-mode GUI layer laid out in a fixed
 * design resolution. GUIScreen_Begin must run before any GUIScreen_ drawing or coordinate call in
 * a frame. It stores the design size and an aspect-matched reference size in two static fields
 * that every conversion reads. Each GUIScreen_ control converts its top-left and bottom-right
 * design points through GUIScreenToMainScreen into a pixel rectangle, then calls the matching
 * UnityEngine.GUI function, so positions and sizes scale together with the screen. Touch tests use
 * the bottom-up camera conversion instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;

using Ionic;
using Ionic.Zlib;
using Ionic.Zip;

using System.IO;


public static class sysHelper
{
    public static StringBuilder stringBuilder = new StringBuilder();

    /// <summary>
    /// Walks the hierarchy depth-first; with child false only obj itself changes, and with child
    /// true every descendant gets the same layer.
    /// </summary>
    public static void SetLayer(GameObject obj,int layer,bool child) {
        obj.layer = layer;
        if (child) {
            for (int i = 0; i < obj.transform.childCount; ++i) {
                SetLayer(obj.transform.GetChild(i).transform.gameObject, layer, child);
            }
        }
    }

    public static GameObject FindChild(GameObject obj,string name) {
	    // Transform.FindChild looks among obj's children by name, and a '/'-separated path reaches
	    // deeper; the result is null when nothing matches.
	    Transform trans = obj.transform.FindChild(name);
	    if (trans != null) {
		    return trans.gameObject;
	    }
	    return null;
    }

    public static GameObject FindChild(string objName, string name) {
        // GameObject.Find only sees active objects, so an inactive parent yields null just like a
        // missing one.
        GameObject obj = GameObject.Find(objName);
        if (obj != null) {
            Transform trans = obj.transform.FindChild(name);
            if (trans != null) {
                return trans.gameObject;
            }
        }
	    return null;
    }

    public static T FindComponent<T>() where T : Component {
        // Returns the first loaded active object of type T that Unity finds, or null; the cast
        // only turns a wrong type into null.
        return GameObject.FindObjectOfType(typeof(T)) as T;
    }

    public static T FindComponent<T>(GameObject obj) where T : Component {
		return obj.GetComponent<T>();
	}

    public static T FindComponentInChildren<T>(GameObject obj) where T : Component {
		return obj.GetComponentInChildren<T>();
	}

    public static T FindComponentInChildren<T>(GameObject obj,string name) where T : Component {
        // GetComponentsInChildren includes obj itself and, by default, only active objects. The
        // name compared is the owning GameObject's name, and the first match in that order wins.
        T[] comps = obj.GetComponentsInChildren<T>();
        if (comps != null) {
            for (int i = 0; i < comps.Length; ++i) {
                if (comps[i].name == name) {
                    return comps[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search with ordinal string equality; returns the first matching index, or -1 when tbl
    /// is null or holds no match.
    /// </summary>
    public static int GetIndex(string[] tbl, string str)
    {
        if (tbl != null)
        {
            for (int i = 0; i < tbl.Length; i++)
            {
                if (tbl[i] == str)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Entry type for the hash-based GetIndex below, which reads only nameHash.
    /// </summary>
    public class HashCode
    {
        public string name;
        public int nameHash;
    }

    /// <summary>
    /// Matches by hash only: an entry is found when its nameHash equals str.GetHashCode(), so
    /// nameHash has to hold the hash of that same string. Unlike the string overload, a miss or a
    /// null table returns 0.
    /// </summary>
    public static int GetIndex<T>(T[] tbl, string str) where T : HashCode
    {
        if (tbl != null)
        {
            // str must not be null here once tbl is non-null.
            int hash = str.GetHashCode();
            for (int i = 0; i < tbl.Length; i++)
            {
                if (tbl[i].nameHash == hash)
                {
                    return i;
                }
            }
        }
        return 0;
    }

	public static string GetDataPath(string rootFolder,string fileName) {
		return _GetDataPath(rootFolder,fileName);
	}

    /// <summary>
    /// Depth-first search: the files of the current folder are checked before any subfolder, and
    /// the first full path found is returned, or null when nothing under rootFolder matches.
    /// rootFolder must exist, since GetFiles throws for a missing directory.
    /// </summary>
    private static string _GetDataPath(string rootFolder, string fileName)
    {
        DirectoryInfo dir = new DirectoryInfo(rootFolder);
        if (dir != null)
        {
            //ファイル
            FileInfo[] infos = dir.GetFiles();
            for (int i = 0; i < infos.Length; ++i)
            {
				if(infos[i].Name == fileName) {
					return infos[i].FullName;
				}
            }
            //ディレクトリ
            DirectoryInfo[] dirs = dir.GetDirectories();
            for (int j = 0; j < dirs.Length; ++j)
            {
				// A folder whose name contains any of these three strings is never descended into,
				// so files inside such folders are never returned.
				if(dirs[j].Name.IndexOf("Materials") != -1) continue;
				if(dirs[j].Name.IndexOf("Textures") != -1) continue;
				if(dirs[j].Name.IndexOf(".fbm") != -1) continue;
                string ret = _GetDataPath(dirs[j].FullName, fileName);
				if(!string.IsNullOrEmpty(ret)) {
					return ret;
				}
            }
        }
		return null;
    }

    public static Type GetType(string typeName)
    {
        // Types are looked up by full name only in the assembly that defines sysMonoBehaviour; a
        // name from another assembly, or a misspelled one, gives null.
        var type = typeof(sysMonoBehaviour);
        return type.Assembly.GetType(typeName);
    }

    public static Component AddComponent(GameObject gameObject, string typeName)
    {
        Type type = GetType(typeName);
        // An unknown type name adds nothing and returns null instead of throwing.
        if (type != null)
        {
            return gameObject.AddComponent(type);
        }
        return null;
    }

    /// <summary>
    /// Evenly spaced values from 0 to range inclusive: numMax 5 and range 1 give 0, 0.25, 0.5,
    /// 0.75, 1. With numMax 1 the only entry is 0, and numMax 0 gives an empty array.
    /// </summary>
    public static float[] GetOffsetTbl(int numMax,float range) {
        float[] tbl = new float[numMax];
        float delta = numMax > 1 ? range/(numMax-1) : range;
        for(int i=0; i<numMax; ++i) {
            tbl[i] = i*delta;
        }
        return tbl;
    }

    public static float[] GetRandomOffsetTbl(int numMax,float range) {
        float[] tbl = new float[numMax];
        float delta = numMax > 1 ? range/(numMax-1) : range;
        for(int i=0; i<numMax; ++i) {
            tbl[i] = i*delta;
        }
        // Same values as GetOffsetTbl, then each slot is swapped with a random slot. Random.Range
        // with int bounds excludes numMax, so ridx is always a valid index.
        for(int i=0; i<numMax; ++i) {
            int ridx = UnityEngine.Random.Range(0,numMax);
            float val = tbl[i];
            tbl[i] = tbl[ridx];
            tbl[ridx] = val;
        }
        return tbl;
    }

    /// <summary>
    /// Pairs an object with a value computed from it.
    /// </summary>
    public class Work<T1,T2> {
        public T1 obj;
        public T2 value;

        public Work(T1 obj,T2 value) {
            this.obj = obj;
            this.value = value;
        }
    }

    public class WorkList<T1,T2> {
        public List< Work<T1,T2> > list = new List< Work<T1,T2> >();

        /// <summary>
        /// action runs once per element here, at construction, in array order; later reads through
        /// the indexer or Action reuse the stored value and never call it again.
        /// </summary>
        public WorkList(T1[] objs,Func<T1,T2> action) {
            for(int i=0; i<objs.Length; ++i) {
                list.Add(new Work<T1,T2>(objs[i],action(objs[i])));
            }
        }

        public Work<T1,T2> this[int index] {
            get { return list[index]; }
        }

        public int Count {
            get { return list.Count; }
        }

        /// <summary>
        /// Calls action with each position and its pair, in list order.
        /// </summary>
        public void Action(Action<int,Work<T1,T2>> action) {
            for(int i=0; i<list.Count; ++i) {
                action(i,list[i]);
            }
        }
    }

    public static Color Color(int r,int g,int b) {
        // Converts 0–255 channel values to Unity's 0–1 range: 255 becomes 1.0 and 128 about 0.502.
        // Inputs are not clamped, so 510 gives 2.0.
        float wk = 1f/255f;
        return new Color(r*wk,g*wk,b*wk);
    }

    public static Color Color(int r,int g,int b,int a) {
        float wk = 1f/255f;
        return new Color(r*wk,g*wk,b*wk,a*wk);
    }

    public static string GetString(int num,bool c) {
        if(c) {
            // "#,0" inserts group separators and keeps at least one digit: 1234567 becomes
            // "1,234,567" and 0 stays "0". The separator character comes from the current culture.
            return string.Format("{0:#,0}",num);
        }
        return num.ToString();
    }

    public static string GetStringRemoveFront(string str,string rm) {
        // Keeps the text from the first occurrence of rm to the end, rm included: "ab/cd" with "/"
        // gives "/cd". Without a match the input comes back unchanged.
        int pos = str.IndexOf(rm);
        if(pos != -1) {
            return str.Substring(pos,(str.Length-pos));
        }
        return str;
    }

    public static string GetStringRemove(string str,string rm) {
        // Cuts the string at the first occurrence of rm: "Enemy(Clone)" with "(Clone)" gives
        // "Enemy". Without a match the input is returned as is.
        int pos = str.IndexOf(rm);
        if(pos != -1) {
            return str.Remove(pos);
        }
        return str;
    }

    public static string GetStringPickup(string str,char st,char ed) {
        // Uses the first st and the first ed: "hp[12]" with '[' and ']' gives "12". ed has to come
        // after st, and a string missing either character yields an empty string.
        int sp = str.IndexOf(st);
        int ep = str.IndexOf(ed);
        if(sp != -1 && ep != -1) {
            return str.Substring(sp+1,ep-sp-1);
        }
        return string.Empty;
    }

    /// <summary>
    /// Same extraction as above, plus head receives everything before st: "hp[12]" gives head "hp"
    /// and pick "12". On false, neither ref argument is touched.
    /// </summary>
    public static bool GetStringPickup(string str,char st,char ed,ref string head,ref string pick) {
        int sp = str.IndexOf(st);
        int ep = str.IndexOf(ed);
        if(sp != -1 && ep != -1) {
            pick = str.Substring(sp+1,ep-sp-1);
        }
        else {
            return false;
        }
        head = str.Remove(sp);
        return true;
    }

    public static string GetHeadUpper(this string str) {
        // Needs at least one character. Only ASCII a to z is shifted to upper case; any other
        // first character is kept as it is.
        char c = str[0];

        if( ('a' <= c) && (c <= 'z') ){
			c = (char)(c + ('A' - 'a'));
		}
		return c + str.Substring(1);
    }

    public static UnityEngine.Object LoadResource( string path, Type type ) {
		// Resources.Load takes a path without extension, so the extension is dropped while the
		// folder part is kept: "UI/Icons/star.png" becomes "UI/Icons/star".
		string wk1 = Path.GetDirectoryName(path) + "/" + Path.GetFileNameWithoutExtension(path);
		return Resources.Load( wk1, type );
	}

    /// <summary>
    /// path is a file path: the last segment is dropped and only its folders are created.
    /// </summary>
    public static void MakeDirectory(string path) {
		path = Path.GetDirectoryName(path);
		path = path.Replace('\\','/');
        string[] src = path.Split('/');
        string make = string.Empty;
        // Builds each prefix in turn and creates the next level when it is missing: for
        // "a/b/c/file.txt" it checks "a/b", then "a/b/c". A leading '/' leaves src[0] empty, so
        // the prefixes start at the root. Directory.CreateDirectory also creates any missing
        // parents, which covers the first segment.
        for(int i=1; i<src.Length; ++i) {
            make = make + src[i-1];
            if(!Directory.Exists(make + "/" + src[i])) {
                Directory.CreateDirectory(make + "/" + src[i]);
            }
			make += "/";
        }
    }

    public static string PrefsCipherRead(sysCipher.SharedKey key,string prefKey) {
        // A missing key returns an empty string without creating a sysCipher.
        if(!PlayerPrefs.HasKey(prefKey)) {
            return string.Empty;
        }
        sysCipher cipher = new sysCipher();
        cipher.Key = key;
        string src = PlayerPrefs.GetString(prefKey);
        // The stored string is passed to DecryptRijndael unchanged, so it has to have been written
        // by PrefsCipherWrite with the same key.
        return cipher.DecryptRijndael(src);
    }

    public static void PrefsCipherWrite(sysCipher.SharedKey key,string prefKey,string data) {
        sysCipher cipher = new sysCipher();
        cipher.Key = key;
        // Encrypts before storing, so the plain text is never written to PlayerPrefs.
        string src = cipher.EncryptRijndael(data);
        PlayerPrefs.SetString(prefKey,src);
    }

    public static string CalcMd5(string srcStr,Encoding enc)
    {
        // Returns the 16-byte digest as 32 lowercase hex characters. The same string gives
        // different digests under different encodings.
        var md5 = System.Security.Cryptography.MD5.Create();
        var srcBytes = enc.GetBytes(srcStr);
        var destBytes = md5.ComputeHash(srcBytes);
        var destStr = new System.Text.StringBuilder();

        foreach (var destByte in destBytes)
            destStr.Append(destByte.ToString("x2"));

        return destStr.ToString();
	}

    public static string CalcMd5(byte[] srcBytes)
    {
        var md5 = System.Security.Cryptography.MD5.Create();
        var destBytes = md5.ComputeHash(srcBytes);
        var destStr = new System.Text.StringBuilder();

        foreach (var destByte in destBytes)
            destStr.Append(destByte.ToString("x2"));

        return destStr.ToString();
    }

    public static string CalcMd5(FileInfo fileInfo)
    {
        // The whole file is read into one array, so its length has to fit in an int and in memory.
        var readStream = fileInfo.OpenRead();
        var srcBytes   = new byte[readStream.Length];
        readStream.Read(srcBytes, 0, (int)readStream.Length);
        readStream.Close();

        var md5       = System.Security.Cryptography.MD5.Create();
        var destBytes = md5.ComputeHash(srcBytes);

        var destStr = new System.Text.StringBuilder();

        foreach (var destByte in destBytes)
            destStr.Append(destByte.ToString("x2"));

        return destStr.ToString();
    }

    /// <summary>
    /// XORs every byte of the encoded string, then XORs in the count of zero bytes. "AB" in ASCII
    /// gives 0x41 ^ 0x42 = 0x03, and with no zeros the result stays 0x03. Only the low 8 bits of
    /// the count remain after the final cast.
    /// </summary>
    public static byte CheckSum(string srcStr,Encoding enc)
    {
        var srcBytes = enc.GetBytes(srcStr);
        int terminalCount = 0;
        byte destByte = 0;

        for( int i=0; i<srcBytes.Length; ++i) {
            if(srcBytes[i] == 0) terminalCount++;
            destByte = (byte)(destByte^srcBytes[i]);
        }

        destByte = (byte)(destByte^terminalCount);
        return destByte;
    }

	public static string CalcSHA256(string srcStr,Encoding enc)
	{
		// Same hex encoding as CalcMd5, giving 64 lowercase characters for the 32-byte digest.
		var sha256 = System.Security.Cryptography.SHA256.Create();
		var srcBytes = enc.GetBytes(srcStr);
		var destBytes = sha256.ComputeHash(srcBytes);
		var destStr = new System.Text.StringBuilder();
		
		foreach (var destByte in destBytes)
			destStr.Append(destByte.ToString("x2"));
		
		return destStr.ToString();
	}

    /// <summary>
    /// Reference size: the design size widened or heightened to the device's aspect ratio, set by
    /// GUIScreen_Begin.
    /// </summary>
    private static Vector2 m_GUIScreen = Vector2.zero;
    /// <summary>
    /// Design size passed to GUIScreen_Begin; every GUIScreen_ coordinate is given in this space.
    /// </summary>
    private static Vector2 m_GUIScreenFix = Vector2.zero;

    /// <summary>
    /// Keeps the height and derives the width from the device aspect; for example, height 640 on a
    /// 1136x640 screen gives width 1136.
    /// </summary>
    public static Vector2 GUIScreen_SyncHorizontal(Vector2 screenSize)
    {
        Vector2 temp = screenSize;
        float mainAspect = (float)Screen.width/(float)Screen.height; // 実機横:iPhone:1.5 , iPad:1.33333
        temp.x = screenSize.y*mainAspect;
        return temp;
    }

    /// <summary>
    /// Keeps the width and derives the height from the device aspect; for example, width 960 on a
    /// 1024x768 screen gives height 720.
    /// </summary>
    public static Vector2 GUIScreen_SyncVertical(Vector2 screenSize)
    {
        Vector2 temp = screenSize;
        float mainAspect = (float)Screen.height/(float)Screen.width; // 実機横:iPhone:0.6666667 , iPad:0.75
        temp.y = screenSize.x*mainAspect;
        return temp;
    }

    /// <summary>
    /// Tries to keep the design width first. When that would push the height below the design
    /// height, the device is wider than the design, so the height is kept and the width grows
    /// instead. Design 960x640 on 1024x768 gives 960x720; on 1136x640 the first try gives about
    /// 541, so the result is 1136x640. Either way, the reference size covers the whole design area.
    /// </summary>
    public static void GUIScreen_Begin(float width, float height)
    {
        Vector2 refSize = new Vector2(width, height);
        Vector2 newRefSize = GUIScreen_SyncVertical(refSize);

        float over = (newRefSize.y - height)*0.5f;
        if (over < 0.0f)
            newRefSize = GUIScreen_SyncHorizontal(refSize);

        refSize = newRefSize;

        //画面サイズ固定の比率
        m_GUIScreenFix.x = width;
        m_GUIScreenFix.y = height;

        //合わせる画面サイズ
        m_GUIScreen.x = refSize.x;
        m_GUIScreen.y = refSize.y;
    }

    public static void GUIScreen_End()
    {
    }

    //指定したGUI座標をScreen座標で返す
    public static Vector2 GUIScreenToScreen(float x, float y) {
        // Half the extra reference space on each axis, so the design area sits centred: 960x640
        // inside 960x720 gives left 0 and top 40.
        float left	= (m_GUIScreen.x - m_GUIScreenFix.x)*0.5f;
        float top	= (m_GUIScreen.y - m_GUIScreenFix.y)*0.5f;
        return new Vector2(left + x, top + y);
    }

    /// <summary>
    /// Removes the centring margin, so this is the inverse of GUIScreenToScreen.
    /// </summary>
    public static Vector2 ScreenToGUIScreen(float x, float y) {
        float left	= (m_GUIScreen.x - m_GUIScreenFix.x)*0.5f;
        float top	= (m_GUIScreen.y - m_GUIScreenFix.y)*0.5f;
        return new Vector2(x - left, y - top);
    }

    /// <summary>
    /// Adds the centring margin, then scales reference units to pixels. On 1024x768 with reference
    /// 960x720, design point (0,0) becomes (0, 40/720*768 ≈ 42.7) and (960,640) becomes (1024,
    /// 725.3). Converting both corners this way scales widths and heights too.
    /// </summary>
    public static Vector2 GUIScreenToMainScreen(float x, float y) {
        Vector2 screen = GUIScreenToScreen(x, y);
        Vector2 temp = Vector2.zero;
        temp.x = (screen.x/m_GUIScreen.x)*Screen.width;
        temp.y = (screen.y/m_GUIScreen.y)*Screen.height;
        return temp;
    }

    public static Vector2 MainScreenToGUIScreen(float x, float y) {
        Vector2 gui = Vector2.zero;
        // Reverses GUIScreenToMainScreen in the opposite order: pixels become reference units
        // first, then the centring margin is removed.
        gui.x = (x/Screen.width)*m_GUIScreen.x;
        gui.y = (y/Screen.height)*m_GUIScreen.y;

        Vector2 temp = ScreenToGUIScreen(gui.x, gui.y);
        return temp;
    }

    /* GUIScreen描画座標をカメラ描画座標に変換 */
    public static Vector2 GUIScreenToCameraScreen(float x, float y) {
        // Measures from the design centre, scales reference half-sizes to screen half-sizes and
        // flips y, so the result has its origin at the bottom-left like touch and mouse positions.
        // On 1024x768 with reference 960x720 and design 960x640, design point (480,320) maps to
        // the screen centre (512,384).
        x -= m_GUIScreenFix.x*0.5f;
        y -= m_GUIScreenFix.y*0.5f;

        Vector2 temp = Vector2.zero;
        temp.x = x/(m_GUIScreen.x*0.5f)*Screen.width*0.5f;
        temp.y = y/(m_GUIScreen.y*0.5f)*Screen.height*0.5f;

        temp.x += Screen.width*0.5f;
        temp.y =  Screen.height*0.5f - temp.y;

        return temp;
    }

    /* カメラ描画座標をGUIScreen描画座標に変換 */
    public static Vector2 CameraScreenToGUIScreen(float x, float y) {
        // Inverse of GUIScreenToCameraScreen: re-centres, unflips y, scales back to reference
        // units and moves the origin to the design top-left.
        x -= Screen.width*0.5f;
        y = -( y - Screen.height*0.5f );

        Vector2 temp = Vector2.zero;
        temp.x = x/(Screen.width*0.5f)*m_GUIScreen.x*0.5f;
        temp.y = y/(Screen.height*0.5f)*m_GUIScreen.y*0.5f;

        temp.x += m_GUIScreenFix.x*0.5f;
        temp.y += m_GUIScreenFix.y*0.5f;
        return temp;
    }

    /// <summary>
    /// Returns the new slider value in start..end; the rectangle is scaled like every other
    /// GUIScreen_ control.
    /// </summary>
    public static float GUIScreen_HorizontalSlider(float x, float y, float w, float h, float value, float start, float end) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        return GUI.HorizontalSlider(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), value, start, end);
    }

    public static float GUIScreen_HorizontalSlider(bool input,float x, float y, float w, float h, float value, float start, float end) {
        // GUI.enabled is restored after drawing so the input flag affects only this control; every
        // overload that takes input uses the same save-set-restore pattern.
        bool enbale = GUI.enabled;
        GUI.enabled = input;
        float ret = GUIScreen_HorizontalSlider(x,y,w,h,value,start,end);
        GUI.enabled = enbale;
        return ret;
    }

    /// <summary>
    /// Acts as a toggle for one choice. It is tinted yellow while value equals colvalue. A click
    /// sets value to colvalue, or to its opposite when the two were already equal. GUI.color is
    /// left at yellow or white after the call and tints later controls.
    /// </summary>
    public static bool GUIScreen_ButtonColor(float x, float y, float w, float h, string label, ref bool value, bool colvalue,GUIStyle style) {
        bool enable = (value == colvalue);
        if(value == colvalue) {
            GUIScreen_Color(UnityEngine.Color.yellow);
        }
        else {
            GUIScreen_Color(UnityEngine.Color.white);
        }
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        bool ret = false;
        if(style == null) {
            ret = GUI.Button(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label);
        }
        else {
            ret = GUI.Button(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label, style);
        }
        if(ret) {
            if(enable) {
                value = !colvalue;
            }
            else {
                value = colvalue;
            }
            return true;
        }
        return false;
    }

    public static bool GUIScreen_ButtonColor(float x, float y, float w, float h, string label, ref bool value, bool colvalue) {
        return GUIScreen_ButtonColor(x, y, w, h, label, ref value, colvalue, null);
    }

    /// <summary>
    /// A click on the selected button sets value to 0, so 0 acts as "nothing selected"; with
    /// colvalue 0, a click always leaves 0.
    /// </summary>
    public static bool GUIScreen_ButtonColor(float x, float y, float w, float h,string label,ref int value,int colvalue,GUIStyle style) {
        bool enable = (value == colvalue);
        if(enable) {
            GUIScreen_Color(UnityEngine.Color.yellow);
        }
        else {
            GUIScreen_Color(UnityEngine.Color.white);
        }
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        bool ret = false;
        if(style == null) {
            ret = GUI.Button(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label);
        }
        else {
            ret = GUI.Button(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label, style);
        }
        if(ret) {
            if(enable) {
                value = 0;
            }
            else {
                value = colvalue;
            }
            return true;
        }
        return false;
    }

    public static bool GUIScreen_ButtonColor(float x, float y, float w, float h,string label,ref int value,int colvalue) {
        return GUIScreen_ButtonColor(x, y, w, h, label, ref value, colvalue, null);
    }

    /// <summary>
    /// Same as the int overload but without a style; 0 again means nothing selected.
    /// </summary>
    public static bool GUIScreen_ButtonColor(float x, float y, float w, float h,string label,ref float value,float colvalue) {
        bool enable = (value == colvalue);
        if(enable) {
            GUIScreen_Color(UnityEngine.Color.yellow);
        }
        else {
            GUIScreen_Color(UnityEngine.Color.white);
        }
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);

        if(GUI.Button(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label)) {
            if(enable) {
                value = 0;
            }
            else {
                value = colvalue;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Equality goes through Equals, so value must not be null for reference types; deselecting
    /// stores default(T).
    /// </summary>
    public static bool GUIScreen_ButtonColor<T>(float x, float y, float w, float h,string label,ref T value,T colvalue) {
        bool enable = value.Equals(colvalue);
        if(enable) {
            GUIScreen_Color(UnityEngine.Color.yellow);
        }
        else {
            GUIScreen_Color(UnityEngine.Color.white);
        }
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);

        if(GUI.Button(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label)) {
            if(enable) {
                value = default(T);
            }
            else {
                value = colvalue;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Highlighted when any element of value equals any element of colvalue. A click clears value
    /// and, if it was not highlighted, refills it with all of colvalue, so the list switches
    /// between holding the whole group and holding nothing. With colvalue null, a click changes
    /// nothing but still returns true.
    /// </summary>
    public static bool GUIScreen_ButtonColor<T>(float x, float y, float w, float h,string label,List<T> value,T[] colvalue) {
        bool enable = false;
        if((value != null) && (colvalue != null)) {
            for(int i=0;i<value.Count;++i) {
                for(int ii=0;ii<colvalue.Length;++ii) {
                    if(value[i].Equals(colvalue[ii])) {
                        enable = true;
                        break;
                    }
                }
            }
        }
        if(enable) {
            GUIScreen_Color(UnityEngine.Color.yellow);
        }
        else {
            GUIScreen_Color(UnityEngine.Color.white);
        }
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);

        if(GUI.Button(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label)) {
            if(colvalue != null) {
                value.Clear();
                if(!enable) {
                    for(int ii=0;ii<colvalue.Length;++ii) {
                        value.Add(colvalue[ii]);
                    }
                }
            }
            return true;
        }
        return false;
    }

    public static bool GUIScreen_Button(float x, float y, float w, float h, string label) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        // GUI.Button reports true only for the frame in which the click completes.
        if(GUI.Button(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label)) {
            return true;
        }
        return false;
    }

    public static bool GUIScreen_Button(bool input,float x, float y, float w, float h, string label) {
        bool enable = GUI.enabled;
        GUI.enabled = input;
        bool ret = GUIScreen_Button(x,y,w,h,label);
        GUI.enabled = enable;
        return ret;
    }

    public static bool GUIScreen_Button(float x, float y, float w, float h, string label,GUIStyle style) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        if(GUI.Button(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label,style)) {
            return true;
        }
        return false;
    }

    public static bool GUIScreen_Button(bool input,float x, float y, float w, float h, string label,GUIStyle style) {
        bool enable = GUI.enabled;
        GUI.enabled = input;
        bool ret = GUIScreen_Button(x,y,w,h,label,style);
        GUI.enabled = enable;
        return ret;
    }

    /// <summary>
    /// GUI.RepeatButton reports true on every frame while the button is held down.
    /// </summary>
    public static bool GUIScreen_RepeatButton(float x, float y, float w, float h, string label) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        if(GUI.RepeatButton(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label)) {
            return true;
        }
        return false;
    }

    public static bool GUIScreen_RepeatButton(bool input,float x, float y, float w, float h, string label) {
        bool enable = GUI.enabled;
        GUI.enabled = input;
        bool ret = GUIScreen_RepeatButton(x,y,w,h,label);
        GUI.enabled = enable;
        return ret;
    }

    public static void GUIScreen_Box(float x, float y, float w, float h, string label,GUIStyle style) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        GUI.Box(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label, style);
    }

    public static void GUIScreen_Box(float x, float y, float w, float h, string label) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        GUI.Box(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label);
    }

    public static void GUIScreen_BoxRect(float left, float top, float right, float bottom, string label) {
        Vector2 l = GUIScreenToMainScreen(left, top);
        Vector2 r = GUIScreenToMainScreen(right, bottom);
        GUI.Box(new Rect(l.x, l.y, r.x - l.x, r.y - l.y), label);
    }

    /// <summary>
    /// Returns the toggled state; the caller has to store it and pass it back as sw on the next
    /// call.
    /// </summary>
    public static bool GUIScreen_Toggle(float x, float y, float w, float h, bool sw , string label) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        return GUI.Toggle(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), sw, label);
    }

    public static bool GUIScreen_Toggle(bool input,float x, float y, float w, float h, bool sw , string label) {
        bool enable = GUI.enabled;
        GUI.enabled = input;
        bool ret = GUIScreen_Toggle(x,y,w,h,sw,label);
        GUI.enabled = enable;
        return ret;
    }

    public static void GUIScreen_Label(float x, float y, float w, float h, string label) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        // Copies the skin's label style so the alignment change stays local to this call and does
        // not alter the shared skin.
        GUIStyle style = new GUIStyle(GUI.skin.GetStyle("label"));
        style.alignment = TextAnchor.UpperLeft;
        GUI.Label(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label, style);
    }

    public static void GUIScreen_CenterLabel(float x, float y, float w, float h, string label) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        GUIStyle style = new GUIStyle(GUI.skin.GetStyle("label"));
        style.alignment = TextAnchor.MiddleCenter;
        GUI.Label(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label, style);
    }

    /// <summary>
    /// Same as GUIScreen_Label but with a caller-chosen alignment; the copied style leaves the skin
    /// untouched.
    /// </summary>
    public static void GUIScreen_Label(float x, float y, float w, float h, string label, TextAnchor anchor) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        GUIStyle style = new GUIStyle(GUI.skin.GetStyle("label"));
        style.alignment = anchor;
        GUI.Label(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label, style);
    }

    /*Array*/
    public static int GUIScreen_Toolbar(float x, float y, float w, float h, int select, string[] texts) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        return GUI.Toolbar(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), select, texts);
    }

    public static int GUIScreen_SelectionGrid(float x, float y, float w, float h, int select, string[] texts,int xcount) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        return GUI.SelectionGrid(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), select, texts, xcount);
    }

    public static int GUIScreen_SelectionGrid(bool input,float x, float y, float w, float h, int select, string[] texts,int xcount) {
        bool enable = GUI.enabled;
        GUI.enabled = input;
        int ret = GUIScreen_SelectionGrid(x,y,w,h,select,texts,xcount);
        GUI.enabled = enable;
        return ret;
    }

    /// <summary>
    /// Single-column variant: xcount is fixed to 1, so the entries are stacked vertically.
    /// </summary>
    public static int GUIScreen_SelectionGrid(float x, float y, float w, float h, int select, string[] texts) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        return GUI.SelectionGrid(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), select, texts, 1);
    }

    public static int GUIScreen_SelectionGrid(bool input,float x, float y, float w, float h, int select, string[] texts) {
        bool enable = GUI.enabled;
        GUI.enabled = input;
        int ret = GUIScreen_SelectionGrid(x,y,w,h,select,texts);
        GUI.enabled = enable;
        return ret;
    }

    /// <summary>
    /// Returns the edited text; the caller has to pass it back as label on the next call, or the
    /// typing is lost.
    /// </summary>
    public static string GUIScreen_TextField(float x, float y, float w, float h, string label) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        return GUI.TextField(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label);
    }

    public static string GUIScreen_TextField(bool input,float x, float y, float w, float h, string label) {
        bool enable = GUI.enabled;
        GUI.enabled = input;
        string ret = GUIScreen_TextField(x,y,w,h,label);
        GUI.enabled = enable;
        return ret;
    }

    /// <summary>
    /// Edits an int through a text buffer kept in work under key, so text that is not yet a number
    /// survives between frames. Each call first parses the buffered text, or value's own text when
    /// none is stored. A valid number that differs from value is reported through callback and
    /// written back; invalid text tints the field red. Text typed during this call is only stored,
    /// so value catches up one call later. Returns true when the text changed during this call.
    /// </summary>
    public static bool GUIScreen_TextField(bool input,float x, float y, float w, float h, string label , string key , IDictionary work , ref int value , Action<string,object> callback)
    {
        bool result = false;
        float delta = 0.0f;

        string str = MiniJSONUtil.GetSafeString(work,key);
        if(string.IsNullOrEmpty(str)) {
            str = value.ToString();
        }
        int newValue = 0;
        if(int.TryParse(str,out newValue)) {
            if(value != newValue) {
                if(callback != null) {
                    callback(key,newValue);
                }
                value = newValue;
            }
            GUIScreen_Color(UnityEngine.Color.white);
        }
        else {
            GUIScreen_Color(UnityEngine.Color.red);
        }

        // A non-empty label takes a fixed 96 design units on the left, and the field gets the rest
        // of w.
        if(!string.IsNullOrEmpty(label)) {
            GUIScreen_Label(x,y,96,h,label);
            delta = 96;
        }
        string text = GUIScreen_TextField(input,x+delta,y,w-delta,h,str);
        if(text != str) {
            result = true;
            MiniJSONUtil.Set(work,key,text);
        }
        // Resets the tint so the red or white does not carry over to later controls.
        GUIScreen_Color(UnityEngine.Color.white);
        return result;
    }

    /// <summary>
    /// Same buffered editing as the int overload, parsing with long.TryParse.
    /// </summary>
    public static bool GUIScreen_TextField(bool input,float x, float y, float w, float h, string label , string key , IDictionary work , ref long value , Action<string,object> callback)
    {
        bool result = false;
        float delta = 0.0f;

        string str = MiniJSONUtil.GetSafeString(work,key);
        if(string.IsNullOrEmpty(str)) {
            str = value.ToString();
        }
        long newValue = 0;
        if(long.TryParse(str,out newValue)) {
            if(value != newValue) {
                if(callback != null) {
                    callback(key,newValue);
                }
                value = newValue;
            }
            GUIScreen_Color(UnityEngine.Color.white);
        }
        else {
            GUIScreen_Color(UnityEngine.Color.red);
        }

        if(!string.IsNullOrEmpty(label)) {
            GUIScreen_Label(x,y,96,h,label);
            delta = 96;
        }
        string text = GUIScreen_TextField(input,x+delta,y,w-delta,h,str);
        if(text != str) {
            result = true;
            MiniJSONUtil.Set(work,key,text);
        }
        GUIScreen_Color(UnityEngine.Color.white);
        return result;
    }

    /// <summary>
    /// Same buffered editing as the int overload, parsing with float.TryParse in the current
    /// culture.
    /// </summary>
    public static bool GUIScreen_TextField(bool input,float x, float y, float w, float h, string label , string key , IDictionary work , ref float value , Action<string,object> callback)
    {
        bool result = false;
        float delta = 0.0f;

        string str = MiniJSONUtil.GetSafeString(work,key);
        if(string.IsNullOrEmpty(str)) {
            str = value.ToString();
        }
        float newValue = 0f;
        if(float.TryParse(str,out newValue)) {
            if(value != newValue) {
                if(callback != null) {
                    callback(key,newValue);
                }
                value = newValue;
            }
            GUIScreen_Color(UnityEngine.Color.white);
        }
        else {
            GUIScreen_Color(UnityEngine.Color.red);
        }

        if(!string.IsNullOrEmpty(label)) {
            GUIScreen_Label(x,y,96,h,label);
            delta = 96;
        }
        string text = GUIScreen_TextField(input,x+delta,y,w-delta,h,str);
        if(text != str) {
            result = true;
            MiniJSONUtil.Set(work,key,text);
        }
        GUIScreen_Color(UnityEngine.Color.white);
        return result;
    }

    /// <summary>
    /// Splits the width left after the label and a 16-unit ", " separator into two equal fields.
    /// The components are buffered under key + ".x" and key + ".y", and each reports its own change
    /// through callback.
    /// </summary>
    public static bool GUIScreen_TextField(bool input,float x, float y, float w, float h, string label , string key , IDictionary work , ref Vector2 value , Action<string,object> callback)
    {
        bool result = false;
        float delta = 0.0f;

        if(!string.IsNullOrEmpty(label)) {
            GUIScreen_Label(x,y,96,h,label);
            delta = 96;
        }

        float space = (w-delta-16f)/2f;
        result |= GUIScreen_TextField(input,x+delta,y,space,h,null,key + ".x",work,ref value.x,callback);
        GUIScreen_Label(x+delta+space,y,16,h,", ");
        result |= GUIScreen_TextField(input,x+delta+space+16f,y,space,h,null,key + ".y",work,ref value.y,callback);

        return result;
    }

    /// <summary>
    /// The four components share the width left after the label and a 16-unit separator, buffered
    /// under key + ".r", ".g", ".b" and ".a"; callback receives each channel as a float.
    /// </summary>
    public static bool GUIScreen_TextField(bool input,float x, float y, float w, float h, string label , string key , IDictionary work , ref Color value , Action<string,object> callback)
    {
        bool result = false;
        float delta = 0.0f;

        if(!string.IsNullOrEmpty(label)) {
            GUIScreen_Label(x,y,96,h,label);
            delta = 96;
        }

        float space = (w-delta-16f)/4f;
        result |= GUIScreen_TextField(input,x+delta,y,space,h,null,key + ".r",work,ref value.r,callback);
        GUIScreen_Label(x+delta+space,y,16,h,", ");
        result |= GUIScreen_TextField(input,x+delta+space+16f,y,space,h,null,key + ".g",work,ref value.g,callback);
        GUIScreen_Label(x+delta+space,y,16,h,", ");
        result |= GUIScreen_TextField(input,x+delta+space+space+16f,y,space,h,null,key + ".b",work,ref value.b,callback);
        GUIScreen_Label(x+delta+space,y,16,h,", ");
        result |= GUIScreen_TextField(input,x+delta+space+space+space+16f,y,space,h,null,key + ".a",work,ref value.a,callback);

        return result;
    }

    /// <summary>
    /// Takes edges instead of a size; the rectangle is built from the converted corners, just like
    /// the sized variants.
    /// </summary>
    public static string GUIScreen_TextFieldRect(float left, float top, float right, float bottom, string label) {
        Vector2 l = GUIScreenToMainScreen(left, top);
        Vector2 r = GUIScreenToMainScreen(right, bottom);
        return GUI.TextField(new Rect(l.x, l.y, r.x - l.x, r.y - l.y), label);
    }

    public static void GUIScreen_Pos(float x, float y, float w, float h, string label, Vector3 pos) {
        Vector2 left = GUIScreenToMainScreen(x, y);
        Vector2 right= GUIScreenToMainScreen(x + w, y + h);
        // F2 shows each axis with two decimals, for example "X:1.50,Y:0.00,Z:-2.25".
        string posText = string.Format("X:{0:F2},Y:{1:F2},Z:{2:F2}", pos.x, pos.y, pos.z);
        GUI.Label(new Rect(left.x, left.y, right.x - left.x, right.y - left.y), label + " " + posText);
    }

    //座標
    public static Vector2 GUIScreen_BeginScrollView(float x,float y,float w,float h,Vector2 v,float mx, float my, float mw, float mh) {
        Vector2 left,right,mleft,mright;
        left = GUIScreenToMainScreen(x, y);
        right= GUIScreenToMainScreen(x + w, y + h);
        mleft = GUIScreenToMainScreen(mx, my);
        mright= GUIScreenToMainScreen(mx + mw, my + mh);

        return GUI.BeginScrollView(
            new Rect(left.x, left.y, right.x - left.x, right.y - left.y),
            v ,
            new Rect(mleft.x, mleft.y, mright.x - mleft.x, mright.y - mleft.y)
        );
    }
    public static void GUIScreen_EndScrollView() {
        GUI.EndScrollView();
    }

    public static void GUIScreen_Color(Color col) {
        // GUI.color stays set until it is changed again and tints every control drawn after it.
        GUI.color = col;
    }

    /*Style*/
    public static void GUIScreen_SkinColor(string style, Color col) {
        // Changes the shared skin style in place, so the new text colour applies to every control
        // that uses that style from now on.
        GUIStyle buttonStyle = GUI.skin.GetStyle(style);
        buttonStyle.normal.textColor = col;
    }

    /*Style*/
    public static float GUIScreen_GetLineHeight(string style) {
        // Turns the style's line height in pixels into design units using its share of the screen
        // height: 20 pixels on a 768-pixel screen with design height 640 gives about 16.7.
        GUIStyle buttonStyle = GUI.skin.GetStyle(style);
        float temp = (float)buttonStyle.lineHeight/(float)Screen.height;
        return m_GUIScreenFix.y*temp;
    }

    /// <summary>
    /// tx and ty are bottom-up pixel coordinates. After the y flip the rectangle's top edge has the
    /// larger y, so the test is right.y &lt; ty &lt; left.y. Points exactly on an edge count as
    /// outside.
    /// </summary>
    public static bool GUIScreen_IsTouch(float x, float y, float w, float h, float tx, float ty) {
        Vector2 left,right;
        left = GUIScreenToCameraScreen(x, y);
        right= GUIScreenToCameraScreen( x + w,  y + h);

        if(left.x < tx && right.x > tx && right.y < ty && left.y > ty) return true;

        return false;
    }
}
