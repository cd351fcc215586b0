/*
 * Turns event message text with bracketed codes into NGUI label markup and records data for each
 * tag. Parse walks the text with SearchTag, which splits off the text before each [..] pair.
 * ParseCode identifies the code, and ParseCodeValue stores its arguments in static slots.
 * ApplyCode reads those slots to build the replacement text, and CreateTagData copies them into
 * s_TagDatas. ParseExt splits a message into lines, parses each one, and builds a banner sprite or
 * a label for it under a UIGridArrange, guided by the bitmask and GetTagData.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// イベント話数テキストパーサークラス
/// </summary>
public static class appUiEventMessageParse
{
    //------------------------------------------------------
    // Enums
    //------------------------------------------------------

    /// <summary>
    /// 描画コンポーネントタイプ
    /// </summary>
    public enum FORMAT_CODE
    {
        /// <summary>センタリング</summary>
        LINE_CENTER = 0,

        /// <summary>キャラクター顔画像表示</summary>
        CHARA_IMAGE = 1,

        /// <summary>ステージID名表示</summary>
        STAGE_ID = 2,

        /// <summary>アイテム名表示</summary>
        ITEM = 3,

        /// <summary>文字色</summary>
        COLOR = 4,

        /// <summary>画像表示</summary>
        IMAGE = 5,

        /// <summary>文字倍率変更</summary>
        SCALE = 6,

        /// <summary>バナー表示</summary>
        BANNER_EX = 7,

        /// <summary>共通バナー表示</summary>
        BANNER = 8,

        /// <summary>無効なリンク色</summary>
        INVALID_URL,

        /// <summary>リンク先</summary>
        URL,

        /// <summary>最大数</summary>
        MAX,

        /// <summary>無し</summary>
        NONE,
    }

    // ---
    // Constants
    // ---

    static readonly string[] FORMAT_CODES_CHAR =
    {
        "LC",
        "IC",
        "ST",
        "IT",
        "C",
        "I",
        "S",
        "xb",
        "b",
        "nu",
        "u",
    };

    /// <summary>
    /// Brackets whose content matches no code are removed together with that content, so NGUI
    /// markup such as [-] does not survive Parse, and [u] or [b] are read as the u and b codes. The
    /// markup that ApplyCode emits is appended after the search and is not scanned again.
    /// </summary>
    public static readonly string FORMAT_START_CHAR = "[";
    public static readonly string FORMAT_END_CHAR = "]";

    /// <summary>
    /// Indexed by the number in a C tag, 0..9. Out-of-range numbers are clamped into that range.
    /// Index 9 is the only colour for which Parse sets the COLOR bit, and ParseExt turns that bit
    /// into a blinking label.
    /// </summary>
    static readonly Color[] COLOR_TBL =
    {
        Color.black,
        Color.blue,
        Color.red,
        Color.magenta,
        Color.green,
        Color.cyan,
        Color.yellow,
        Color.white,
        new Color(1.0f, 0.64705884f, 0.0f),
        Color.grey,
    };

    /// <summary>
    /// Banners are scaled to this width with their aspect ratio kept; see SetBannerSprite.
    /// </summary>
    const float BANNER_WIDTH = 682.0f;

    // ---
    // Variables
    // ---


    static int s_IntValue = 0;
    /// <summary>
    /// These argument slots are filled by ParseCodeValue for the tag just read, read by ApplyCode,
    /// and copied and then reset by CreateTagData. Tags that never call CreateTagData (ST, IT, and
    /// C with any index other than 9) leave their values here. The next TagData built can therefore
    /// carry those values.
    /// </summary>
    static long s_LongValue = 0;
    static string s_StrValue1 = string.Empty;
    static string s_StrValue2 = string.Empty;
    static string s_AtlasName = string.Empty;
    /// <summary>
    /// Holds TagData only for the latest Parse call, because Parse clears it on entry.
    /// </summary>
    static List<TagData> s_TagDatas = new List<TagData>();
    /// <summary>
    /// Overwritten by every Parse call. The one- and two-argument overloads pass green.
    /// </summary>
    static Color s_LinkColor = Color.green;
    static Color s_InvalidLinkColor = new Color(0.3f, 0.3f, 0.3f, 1.0f);

    public static string GetTagString(FORMAT_CODE code)
    {
        // For LINE_CENTER..URL, the enum value is the index into FORMAT_CODES_CHAR. MAX and NONE
        // have no letters. The result excludes the brackets.
        if (code == FORMAT_CODE.MAX || code == FORMAT_CODE.NONE)
        {
            return string.Empty;
        }
        return FORMAT_CODES_CHAR[(int)code];
    }

    //==============================================================
    // Methods
    //==============================================================


    public class TagData
    {
        /// <summary>
        /// A copy of the static slots taken when the tag was parsed. strValue1 and strValue2 hold
        /// label and link for u, sprite and link for b and xb, and intValue holds the step for S.
        /// </summary>
        public FORMAT_CODE tag;
        public int intValue = 0;
        public long longValue = 0;
        public string strValue1 = string.Empty;
        public string strValue2 = string.Empty;
        public string altasName = string.Empty;
    }

    public static string getAtlasName { get { return s_AtlasName; } } 

    /// <summary>
    /// パースを行います
    /// </summary>
    public static string Parse(string source)
    {
        int temp = 0;
        return Parse(source, out temp);
    }

    /// <summary>
    /// パース結果のフラグ付き
    /// </summary>
    public static string Parse(string source, out int bitMask)
    {
        return Parse(source, out bitMask, Color.green);
    }

    /// <summary>
    /// リンクの色を指定してパース
    /// </summary>
    public static string Parse(string source, out int bitMask, Color linkColor)
    {
        // After this point, tag data and link colour from an earlier call are gone, so GetTagData
        // reflects only this source.
        s_TagDatas.Clear();
        bitMask = 0;
        s_LinkColor = linkColor;

        //---
        // 不要文字削除
        string text = source.Replace(@"\r", string.Empty);
        // These verbatim patterns match a backslash followed by the letter r or t as two
        // characters, not a carriage return or tab. [LF] becomes a real newline.
        text = text.Replace(@"\t", string.Empty);
        text = text.Replace(@"[LF]", "\n");

        string outText = string.Empty;

        FORMAT_CODE code = FORMAT_CODE.NONE;
        string codeText = string.Empty;
        string preText = string.Empty;

        // Each pass consumes the text up to and including one [..] pair, and SearchTag returns
        // empty once no [ remains. Example: "Go [C2:now]!" gives preText "Go ", code COLOR with
        // slot 2, and codeText "now". A final pass then gives preText "!".
        while (!string.IsNullOrEmpty(text))
        {
            text = SearchTag(text, out preText, out code, out codeText);
            string insert = string.Empty;

            switch (code)
            {
                case FORMAT_CODE.COLOR:
                    insert = preText + ApplyCode(code, codeText);
                    // Only colour index 9 sets the bit and stores TagData. Other colours only
                    // change the text.
                    if (s_IntValue == 9)
                    {
                        // Each code sets the bit whose number is its enum value: LINE_CENTER gives
                        // 1, SCALE gives 64 and URL gives 1024. All values are below 32, so & 0x1F
                        // leaves them unchanged.
                        bitMask |= (1 << ((int)code & 0x1F));
                        s_TagDatas.Add(CreateTagData(code));
                    }
                    break;
                case FORMAT_CODE.URL:
                    insert = preText + ApplyCode(code, codeText);
                    bitMask |= (1 << ((int)code & 0x1F));
                    s_TagDatas.Add(CreateTagData(code));
                    break;
                case FORMAT_CODE.INVALID_URL:
                    insert = preText + ApplyCode(code, codeText);
                    bitMask |= (1 << ((int)code & 0x1F));
                    s_TagDatas.Add(CreateTagData(code));
                    break;
                // LC only sets the bit. Any text after LC inside the brackets is kept as plain
                // text.
                case FORMAT_CODE.LINE_CENTER:
                    insert = preText + codeText;
                    bitMask |= (1 << ((int)code & 0x1F));
                    break;
                // codeText is empty when the tag has a | part, because ParseCodeValue consumed it.
                // Without a |, the sprite name stays in codeText and is inserted.
                case FORMAT_CODE.BANNER:
                    insert = preText + codeText;
                    bitMask |= (1 << ((int)code & 0x1F));
                    s_TagDatas.Add(CreateTagData(code));
                    break;
                case FORMAT_CODE.BANNER_EX:
                    insert = preText + codeText;
                    bitMask |= (1 << ((int)code & 0x1F));
                    s_TagDatas.Add(CreateTagData(code));
                    break;
                case FORMAT_CODE.CHARA_IMAGE:
                case FORMAT_CODE.IMAGE:
                    insert = preText + codeText;
                    bitMask |= (1 << ((int)code & 0x1F));
                    s_TagDatas.Add(CreateTagData(code));
                    break;
                // The step number inside the brackets is dropped from the output; only the TagData
                // keeps it.
                case FORMAT_CODE.SCALE:
                    insert = preText;
                    bitMask |= (1 << ((int)code & 0x1F));
                    s_TagDatas.Add(CreateTagData(code));
                    break;
                // Replaced by a looked-up name, or left as the digits when no table has that id.
                case FORMAT_CODE.STAGE_ID:
                case FORMAT_CODE.ITEM:
                    insert = preText + ApplyCode(code, codeText);
                    break;
                // NONE comes from an unrecognised or unclosed bracket and keeps only the text
                // before the [.
                default:
                    insert = preText;
                    break;
            }


            outText += insert;
        }

        return outText;
    }

    /// <summary>
    /// Resets the slots after copying them, so the next tag starts from zero and empty strings.
    /// </summary>
    static TagData CreateTagData(FORMAT_CODE code)
    {
        TagData tagData = new TagData();
        tagData.tag = code;
        tagData.intValue = s_IntValue;
        tagData.longValue = s_LongValue;
        tagData.strValue1 = s_StrValue1;
        tagData.strValue2 = s_StrValue2;
        tagData.altasName = s_AtlasName;

        s_IntValue = 0;
        s_LongValue = 0;
        s_StrValue1 = string.Empty;
        s_StrValue2 = string.Empty;
        s_AtlasName = string.Empty;
        return tagData;
    }

    /// <summary>
    /// Looks up the atlas named in the TagData and sets the sprite name from strValue1 with ".png"
    /// removed. It then scales the widget to BANNER_WIDTH, keeping the aspect ratio: a 341 by 100
    /// sprite gets scale 2 and becomes 682 by 200. A non-empty strValue2 adds a link collider. Each
    /// failed lookup logs an error and skips the later steps that need it.
    /// </summary>
    static void SetBannerSprite(TagData data, appUIEventMessageSprite sprite, bool isScroll)
    {
        appUIAtlasContainer.TexInfo atlas =appUIAtlasContainer.instance.GetTexInfo(data.altasName);

        if (atlas != null)
        {
            sprite.atlas = atlas.atlas;

            if (sprite.atlas != null)
            {
                sprite.spriteName = data.strValue1.Replace(".png", string.Empty);
                
                UISpriteData spriteData = sprite.GetAtlasSprite();
                

                if (spriteData != null)
                {
                    float scale = BANNER_WIDTH / spriteData.width;
                    sprite.width = (int)(spriteData.width * scale);
                    sprite.height = (int)(spriteData.height * scale);
                }
                else
                {
                    appDebugMenu.LogError("atlas( " + data.altasName + " )  dont have sprite >> " + sprite.spriteName);
                    
                }
                sprite.depth = 2;

                if (!string.IsNullOrEmpty(data.strValue2))
                {
                    sprite.SetURLCollider(data.strValue2, isScroll);
                }
            }
            else
            {
                appDebugMenu.LogError("texInfo dont have altas >> " + data.altasName);
            }
        }
        else
        {
            appDebugMenu.LogError("AtlasContainer dont have >> " + data.altasName);
        }
    }

    /// <summary>
    /// パースして生成
    /// </summary>
    public static void ParseExt(string source, UIGridArrange grid)
    {
        // Same as the three-argument form with isScroll false. isScroll is only passed on to link
        // colliders.
        ParseExt( source,  grid, false);
    }

    /// <summary>
    /// パースして生成
    /// </summary>
    public static void ParseExt(string source, UIGridArrange grid, bool isScroll)
    {
        // Does nothing for an empty message, a null grid, or a grid without a descendant label
        // named text. That label is the template for every line.
        if (string.IsNullOrEmpty(source) || grid == null)
		{
			return;
		}

		UILabelExt srcLabel = GameObjectUtil.FindChildComponentAll<UILabelExt>(grid, "text", true);
		if (srcLabel == null)
		{
			return;
		}

        //---
        // 空にする 
        if (grid.transform.childCount > 1)
        {
            //以下の仕様が主な原因で
            /*
             * appUIUtil.CreateNewObjects(srcLabel.gameObject,length)は<text>のコピーを指定数分作って格納してくれる
             * ゲーム上のラベルである<text>は通常teoxt_01だが下記の理由で以下のような名前になることがある(text_02は今回の発生条件でないので割愛）
             * 
             * もとの<text>(src)は変更する前(子ラベルindexの0)にgridの中にあった物を使用している場合はa
             * text_01を使用している(1始まり)
             * appUIUtil.CreateNewObjects(srcLabel.gameObject,length)がsrcを参照した結果、text_01
             */
            for (int i = 0; i < grid.transform.childCount; i++)
            {
                Transform groupChild = grid.transform.GetChild(i);
                // Object.Destroy is delayed until after the current update, so childCount stays
                // the same and indexing by i still visits each child.
                if (groupChild != null && srcLabel.gameObject != groupChild.gameObject)
                {
                    GameObject.Destroy(groupChild.gameObject);
                }
            }
        }
        //---
        // [LF]を改行文字列化
        source = source.Replace(@"\t", string.Empty);
        source = source.Replace("\r\n", "[LF]");//\nとセットで来る事が多いので先に消しておく
        // As in Parse, this matches a backslash followed by n, not a newline character, so a bare
        // newline stays inside a line.
        source = source.Replace(@"\n", "[LF]");
        // Empty entries are kept, so "a[LF][LF]b" gives three lines.
        string[] splits = source.Split(new[] { "[LF]" }, System.StringSplitOptions.None);
        
        //---
        // Prefab化
        int length = splits.Length;

        // Creates one object per line. objects[count] pairs with splits[i] because count advances
        // once per line.
        GameObject[] objects = appUIUtil.CreateNewObjects(srcLabel.gameObject, length);

		//---
		// Label設定
		int count = 0;
        for (int i = 0; i < splits.Length; i++)
        {
            if (splits[i] == null)
            {
                continue;
            }

            int bitmask = 0;

            // Parse runs per line, so GetTagData below sees only this line's tags. For each code
            // it sees only the first tag.
            string parsed = Parse(splits[i], out bitmask);

            //バナー
			if (isOnBit(bitmask, FORMAT_CODE.BANNER))
            {
                // A b tag turns the whole line into a banner and its text is not shown. b is
                // checked before xb, so a line with both uses the b data.
                appUIEventMessageSprite sprite = objects[count].AddComponent<appUIEventMessageSprite>();
                sprite.gameObject.name = "sprite_" + (count + 1).ToString("00");
                sprite.pivot = UIWidget.Pivot.Top;

                TagData data = GetTagData(FORMAT_CODE.BANNER);
                
                
                if (data != null)
                {
                    SetBannerSprite(data, sprite, isScroll);
                }
                
                
            }
            //バナー(拡張)
            else if (isOnBit(bitmask, FORMAT_CODE.BANNER_EX))
            {
                appUIEventMessageSprite sprite = objects[count].AddComponent<appUIEventMessageSprite>();
                sprite.gameObject.name = "sprite_" + (count + 1).ToString("00");
                sprite.pivot = UIWidget.Pivot.Top;

                TagData data = GetTagData(FORMAT_CODE.BANNER_EX);

                if (data != null)
                {
                    SetBannerSprite(data, sprite, isScroll);
                }
            }
            else//それ以外
            {
                // Text lines copy font, size, depth and box size from the template onto a new
                // UILabelExt. The copied alignment is then replaced according to the LC bit.
                Color baseColor = srcLabel.color;
                UILabelExt label = objects[count].AddComponent<UILabelExt>();
                label.name = srcLabel.name + (count + 1).ToString("00");
                label.trueTypeFont = srcLabel.trueTypeFont;
                label.alignment = srcLabel.alignment;
                label.width = srcLabel.width;
                label.height = srcLabel.height;
                label.depth = srcLabel.depth;
                label.fontSize = srcLabel.fontSize;
                label.overflowMethod = srcLabel.overflowMethod;
                // An empty line gets a newline instead of empty text.
                label.text = string.IsNullOrEmpty(parsed) ? "\n" : parsed;

                //色設定
                if (baseColor != Color.white)
                {
                    // A non-white template colour is applied by wrapping the text in NGUI colour
                    // markup; label.color is not set.
                    label.text = "[" + appUIUtil.ColorToHexStringRGB(baseColor) + "]" + label.text + "[-]";
                }

                label.pivot = UIWidget.Pivot.Top;

                //センタリング
                if (isOnBit(bitmask, FORMAT_CODE.LINE_CENTER))
                {
                    label.alignment = NGUIText.Alignment.Center;
                }
                else
                {
                    label.alignment = NGUIText.Alignment.Left;
                }

                //文字倍率
                if (isOnBit(bitmask, FORMAT_CODE.SCALE))
                {
                    TagData data = GetTagData(FORMAT_CODE.SCALE);
                    

                    if (data != null)
                    {
                        // Step 1 keeps the size, 2 gives 1.5x, 3 gives 2x, and any other value
                        // keeps the size. Example: fontSize 24 with step 2 becomes 36.
                        float scale = 1.0f;
                        if (data.intValue == 1)
                        {
                            scale = 1.0f;
                        }
                        else if (data.intValue == 2)
                        {
                            scale = 1.5f;
                        }
                        else if (data.intValue == 3)
                        {
                            scale = 2.0f;
                        }

                        label.fontSize = (int)(label.fontSize * scale);
                    }
                }

                //色付き文字
                if (isOnBit(bitmask, FORMAT_CODE.COLOR))
                {
                    // Reached only for colour index 9. A blinking line gets no link collider even
                    // if it also has a u tag.
                    label.SetBlink();
                }
                else if (isOnBit(bitmask, FORMAT_CODE.URL))
                {
                    TagData data = GetTagData(FORMAT_CODE.URL);
                    if (data != null)
                    {
                        // Passes the label and link from u:link|label. With plain u:label, the
                        // link slot is empty.
                        label.SetURLCollider(data.strValue1, data.strValue2, isScroll);
                    }

                }
            }

            count++;
        }

		// 再配置
		grid.Reposition();
	}

	static bool isOnBit(int mask, FORMAT_CODE code)
    {
        // Reads the same layout Parse builds: bit n belongs to the code whose value is n.
        return (mask & (1 << (int)code)) != 0;
    }

    /// <summary>
    /// 色付きかどうか
    /// </summary>
    public static bool isOnBitColor(int mask)
    {
        return isOnBit(mask, FORMAT_CODE.COLOR);
    }

    /// <summary>
    /// リンク設定かどうか
    /// </summary>
    public static bool isOnBitURL(int mask)
    {
        return isOnBit(mask, FORMAT_CODE.URL);
    }

    public static TagData GetTagData(FORMAT_CODE code)
    {
        // Returns the first stored TagData with that code from the latest Parse, or null if there
        // is none.
        if (s_TagDatas != null && s_TagDatas.Count > 0)
        {
            return s_TagDatas.Find((o) => { return o.tag == code; });
        }

        return null;
    }

    // ----
    // コード検索

    static string SearchTag(string target
        , out string preText
        , out FORMAT_CODE code
        , out string codeText)
    {
        // Returns the text after the closing bracket for the next pass. With no [, all of the text
        // is preText and the empty result ends Parse. With a [ but no ], the [ is dropped, code
        // stays NONE and the rest is returned. For example, "a[b" ends up as "ab".
        code = FORMAT_CODE.NONE;
        preText = string.Empty;
        codeText = string.Empty;

        //[で始まるか？
        int startIndex = target.IndexOf(FORMAT_START_CHAR);
        if (startIndex != -1)
        {
            preText = target.Substring(0, startIndex);
            
            target = target.Substring(startIndex + 1);

            //]を検索
            int endIndex = target.IndexOf(FORMAT_END_CHAR);
            if (endIndex != -1)
            {
                codeText = target.Substring(0, endIndex);
                target = target.Substring(endIndex + 1);

                // Brackets do not nest: the first ] ends the code.
                codeText = ParseCode(codeText, out code);
            }
        }
        else
        {
            preText = target;
            codeText = string.Empty;
            return string.Empty;
        }

        return target;
    }

    /// <summary>
    /// []内文字列からコード文字列を検索
    /// </summary>
    static public string ParseCode(string target, out FORMAT_CODE code)
    {
        code = FORMAT_CODE.NONE;
        // Codes are matched against the start of the first three characters, in table order. That is
        // why the two-letter codes come before the one-letter codes they contain (LC before C,
        // IC/IT before I, ST before S, xb before b, nu before u). Reordering the table changes
        // which code matches.
        string checkText = target.Length > 3 ? target.Substring(0, 3) : target;
        // Loops over all 11 table entries. Example: "ST105" gives checkText "ST1", which matches
        // ST, and "105" goes to ParseCodeValue. With no match, the text is returned unchanged and
        // code stays NONE.
        for (int i = 0; i < 11; i++)
        {
            if (checkText.StartsWith(FORMAT_CODES_CHAR[i], System.StringComparison.Ordinal))
            {
                code = (FORMAT_CODE)i;
                target = target.Substring(FORMAT_CODES_CHAR[i].Length);

                target = ParseCodeValue(target, code);

                break;
            }
        }

        return target;
    }


    /// <summary>
    /// Reads the arguments after the code letters into the static slots and returns the text left
    /// to display. Layouts are C&lt;n&gt;:text, nu:text, u:link|label or u:label, b:sprite|link or
    /// b:sprite, xb:atlas|sprite|link or xb:atlas|sprite, ST&lt;id&gt;, IT&lt;id&gt; and
    /// S&lt;n&gt;. A missing separator logs an error, and the text and slots are left as far as the
    /// code got.
    /// </summary>
    static string ParseCodeValue(string target, FORMAT_CODE code)
    {
        switch (code)
        {
            case FORMAT_CODE.COLOR:

                //数値部分がパース可能かどうか
                int colon = target.IndexOf(':');
                if (colon != -1)
                {
                    //数値部分
                    string intPart = target.Substring(0, colon);

                    //数値テキストをint型にパース
                    if (int.TryParse(intPart, out s_IntValue))
                    {
						// Out-of-range numbers are logged and clamped: C12 becomes 9 and C-1
						// becomes 0.
						if (0 > s_IntValue || s_IntValue >= COLOR_TBL.Length)
						{
							appDebugMenu.LogError("Cタグ: 数値範囲外 >> " + s_IntValue);
							s_IntValue = Mathf.Clamp(s_IntValue, 0, COLOR_TBL.Length - 1);
						}

						//現在位置を":"の次にする
						target = target.Substring(colon + 1);
                    }
                    else
                    {
                        // A failed TryParse sets s_IntValue to 0. The text, including the bad
                        // number and colon, is then shown in COLOR_TBL[0].
                        appDebugMenu.LogError("Cタグ: 数値が適切でない >> " + intPart);
                    }
                }
                else
                {
                    appDebugMenu.LogError("Cタグ: コロンがありません");
                }
                break;
            case FORMAT_CODE.INVALID_URL:

                int colonInvalidUrl = target.IndexOf(':');
                if (colonInvalidUrl != -1)
                {
                    //現在位置を":"の次にする
                    target = target.Substring(colonInvalidUrl + 1);
                }
                else
                {
                    appDebugMenu.LogError("nuタグ: コロンがありません");
                }

                break;
            case FORMAT_CODE.URL:

                int colon2 = target.IndexOf(':');
                if (colon2 != -1)
                {
                    //現在位置を":"の次にする
                    target = target.Substring(colon2 + 1);

                    //URLタグの区切り線を探す
                    int pos = target.IndexOf('|');
                    if (pos != -1)
                    {
                        //URLタグがある場合はURLリンクを取得
                        s_StrValue2 = target.Substring(0, pos);

                        //URLタグを飛ばす
                        target = target.Substring(pos + 1);

                        //色付き文字設定
                        s_StrValue1 = target;
                        // An empty target means only ApplyCode's markup reaches the output.
                        target = string.Empty;
                    }
                    else
                    {
                        //色付き文字設定
                        s_StrValue1 = target;
                    }
                }
                else
                {
                    appDebugMenu.LogError("uタグ: コロンがありません");
                }
                break;
            case FORMAT_CODE.BANNER:
                {
                    int colon3 = target.IndexOf(':');
                    if (colon3 != -1)
                    {
                        //現在位置を":"の次にする
                        target = target.Substring(colon3 + 1);

                        //バナータグの区切り線を探す
                        int pos = target.IndexOf('|');
                        if (pos != -1)
                        {
                            //URLタグがある場合はURLリンクを取得
                            s_StrValue1 = target.Substring(0, pos);

                            //バナータグを飛ばす
                            target = target.Substring(pos + 1);

                            //色付き文字設定
                            s_StrValue2 = target;
                            target = string.Empty;
                        }
                        else
                        {
                            //色付き文字設定
                            s_StrValue1 = target;
                        }

                        // Plain b banners always use this atlas, while xb picks one from its first
                        // argument.
                        s_AtlasName = "atlas_infoimage";
                    }
                    else
                    {
                        appDebugMenu.LogError("bタグ: コロンがありません");
                    }
                }
                break;
            case FORMAT_CODE.BANNER_EX:
                {
                    int colon4 = target.IndexOf(':');
                    if (colon4 != -1)
                    {
                        //現在位置を":"の次にする
                        target = target.Substring(colon4 + 1);

                        //バナータグの区切り線を探す
                        int tagSeparate = target.IndexOf('|');
                        // Example: xb:ev|top.png|LINK gives atlas atlas_banner_ev, sprite top.png
                        // and link LINK. An empty first part, as in xb:|top.png, selects
                        // atlas_banner.
                        if (tagSeparate != -1)
                        {
                            //アトラステクスチャ名を取得
                            string banner_atlasName = target.Substring(0, tagSeparate);

                            //バナータグを飛ばす
                            target = target.Substring(tagSeparate + 1);

                            //共通バナーか否か
                            if(!string.IsNullOrEmpty(banner_atlasName))
                            {
                                s_AtlasName = "atlas_banner_"+banner_atlasName;
                            }else
                            {
                                s_AtlasName = "atlas_banner";
                            }
                            

                            //区切り線を探す
                            int valueSeparate = target.IndexOf('|');
                            if (valueSeparate != -1)
                            {
                                //スプライトを取得
                                s_StrValue1 = target.Substring(0, valueSeparate);

                                //バナータグを飛ばす
                                target = target.Substring(valueSeparate + 1);

                                //色付き文字設定
                                s_StrValue2 = target;
                                target = string.Empty;
                            }
                            else
                            {
                                //色付き文字設定
                                s_StrValue1 = target;
                            }

                        }
                        else
                        {
                            appDebugMenu.LogError("xbタグ: 縦棒がありません");
                        }
                    }
                    else
                    {
                        appDebugMenu.LogError("xbタグ: 縦棒がありません");
                    }
                }
                break;
            // The whole remainder must parse as a number, and a failure leaves s_LongValue at 0.
            // target is not changed, so the digits stay as codeText for ApplyCode to replace.
            case FORMAT_CODE.STAGE_ID:
            case FORMAT_CODE.ITEM:
                //数値のみ取ってくる
                if (long.TryParse(target, out s_LongValue))
                {
                }
                else
                {
                    appDebugMenu.LogError(FORMAT_CODES_CHAR[(int)code] + "タグ: IDが不正");
                }
                break;
            // The step is stored for CreateTagData, and ParseExt maps it to a font size factor.
            case FORMAT_CODE.SCALE:
                if (int.TryParse(target, out s_IntValue))
                {
                }
                else
                {
                    appDebugMenu.LogError("SCALEタグ: IDが不正");
                }

                break;
            default:
                break;
        }


        return target;
    }


    static string ApplyCode(FORMAT_CODE code, string str)
    {
        // LINE_CENTER and SCALE return the text unchanged.
        switch (code)
        {
            case FORMAT_CODE.LINE_CENTER:
            case FORMAT_CODE.SCALE:
                break;
            case FORMAT_CODE.STAGE_ID:
                // The id is tried as a stage (cast to int) and then as a quest id string. If both
                // miss, the digits stay.
                appStageParam.Data stageData = appStageParam.GetData((int)s_LongValue);
                if (stageData != null)
                {
                    str = stageData.GetName();
                }
                else
                {
                    appStageParam.QuestData questData = appStageParam.GetQuestData(s_LongValue.ToString());
                    if (questData != null)
                    {
                        str = questData.GetName();
                    }
                }
                break;
            case FORMAT_CODE.ITEM:
                // Item ids are tried against buildup, evolution, quest, quest effect and ticket
                // data in turn, and the first hit gives the name.
                appItemParam.BuildupData buildupItem = appItemParam.GetBuildupData(s_LongValue);
                if (buildupItem != null)
                {
                    str = buildupItem.GetName();
                }
                else
                {
                    appItemParam.EvolutionData evolItem = appItemParam.GetEvolutionData(s_LongValue);
                    if (evolItem != null)
                    {
                        str = evolItem.GetName();
                    }
                    else
                    {
                        appItemParam.QuestData questItem = appItemParam.GetQuestData(s_LongValue);
                        if (questItem != null)
                        {
                            str = questItem.GetName();
                        }
                        else
                        {
                            appItemParam.QuestEffectData questEffect = appItemParam.GetQuestEffectData(s_LongValue);
                            if (questEffect != null)
                            {
                                str = questEffect.GetName();
                            }
                            else
                            {
                                appItemParam.TicketData tItem = appItemParam.GetTicketData(s_LongValue);
                                if (tItem != null)
                                {
                                    str = tItem.GetName();
                                }
                            }
                        }
                    }
                }
                break;
            case FORMAT_CODE.COLOR:
                // s_IntValue is already clamped when a C tag parsed a number. Example: C2:Hi
                // yields red's hex from ColorToHexStringRGB in brackets, then Hi, then [-].
                Color baseColor = COLOR_TBL[s_IntValue];
                str = "[" + appUIUtil.ColorToHexStringRGB(baseColor) + "]" + str + "[-]";
                break;
            case FORMAT_CODE.INVALID_URL:
                // The text after nu: is shown underlined in the fixed grey; no link is attached.
                str = "[u][" + appUIUtil.ColorToHexStringRGB(s_InvalidLinkColor) + "]" + str + "[-][/u]";
                break;
            // The tag's own text in str is discarded. The label slot is shown if present,
            // otherwise the link slot.
            case FORMAT_CODE.URL:
                //ハードタグがあるかどうか
                if (!string.IsNullOrEmpty(s_StrValue1))
                {
                    str = "[u][" + appUIUtil.ColorToHexStringRGB(s_LinkColor) + "]" + s_StrValue1 + "[-][/u]";
                }
                else
                {
                    str = "[u][" + appUIUtil.ColorToHexStringRGB(s_LinkColor) + "]" + s_StrValue2 + "[-][/u]";
                }
                break;
            default:
                break;
        }

        return str;
    }
}
