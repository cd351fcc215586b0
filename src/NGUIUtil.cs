/*
 * Extension and static helpers that tie Unity transforms and cameras to NGUI widgets. They
 * reparent a transform while keeping its local pose, and convert positions between world, screen
 * and NGUI space. They also swap button sprites, size sprites from their atlas data, and build an
 * atlas sprite list from parsed JSON. The position conversions share one formula: move the screen
 * origin to the screen centre, then scale by the pixel-size adjustment of the first registered
 * UIRoot. GetNGUITo3DPos runs that formula in reverse.
 */
using UnityEngine;
 using System;
 using System.Collections.Generic;
 
 public static class NGUIUtil
 {

   public static void ChangeParentNGUI(this Transform trans, Transform dest)
   {
     // The local position, scale and rotation are captured first because assigning
     // Transform.parent keeps the world pose, which changes these local values under the new
     // parent. They are written back after the move.
     Vector3 local_p = trans.localPosition;
     Vector3 local_s = trans.localScale;
     Quaternion local_r = trans.localRotation;
     
     trans.parent = dest;
     // The object takes the destination's layer so it shares the layer of its new parent.
     trans.gameObject.layer = dest.gameObject.layer;
     UIWidget widget = trans.GetComponent<UIWidget>();
     if(widget != null)
     {
       // A widget is told to create its panel again after the move, because its parent has
       // changed.
       widget.CreatePanel();
     }

     trans.localScale = local_s;
     trans.localPosition = local_p;
     trans.localRotation = local_r;
   }
   
   public static GameObject GetUIRoot()
   {
     // Returns the first child of the tagged object, not the object itself. Returns null with a
     // warning when no object carries the tag.
     GameObject obj = GameObject.FindGameObjectWithTag("UIROOT");
     if (obj == null)
     {
       Debug.LogWarning("UI Rootがありません");
       return null;
     }
     
     return obj.transform.GetChild(0).gameObject;
   }
   
   // 3D座標をNGUI座標系に変換して代入する
   public static void Set3DPosToNGUI( this Transform trans, Vector3 pos )
   {
     trans.localPosition = Get3DPosToNGUI( pos );
   }
   
   // スクリーン座標系をNGUI座標形に変換して代入する
   public static void SetScrPosToNGUI( this Transform trans, Vector3 pos )
   {
     trans.localPosition = GetScrPosToNGUI( pos );
   }
   
   // 3D座標をNGUI座標系に変換して返す
   public static Vector3 Get3DPosToNGUI( Vector3 pos )
   {
     // Reads index 0 of UIRoot.list, so at least one UIRoot must be registered. For example, on a
     // 1280×720 screen a point that projects to (960, 540) is offset to (320, 180), and with an
     // adjustment of 0.5 it becomes (160, 90). Screen depth is dropped, and the result is zero
     // when there is no main camera.
     float adjust = UIRoot.list[0].GetPixelSizeAdjustment(Screen.height);
     
     Camera cam = Camera.main;
     if( cam != null )
     {
       Vector3 v = cam.WorldToScreenPoint( pos );
       Vector3 scr_pos = new Vector3( v.x - Screen.width * 0.5f, v.y - Screen.height * 0.5f, 0.0f );
       scr_pos.x *= adjust;
       scr_pos.y *= adjust;
       return scr_pos;
     }
     return Vector3.zero;
   }
   
   // NGUI座標系を3D座標系に変換して返す
   public static Vector3 GetNGUITo3DPos( Vector3 pos )
   {
     float adjust = UIRoot.list[0].GetPixelSizeAdjustment(Screen.height) ;
     
     Camera cam = Camera.main;
     if( cam != null )
     {
       // Undoes Get3DPosToNGUI: divide by the adjustment, then add back half the screen. The
       // negated camera z is used as the depth, so a camera at z = -10 looking along +z gets depth
       // 10 and the result lands on the z = 0 plane.
       Vector3 v = new Vector3( pos.x / adjust + Screen.width * 0.5f, pos.y / adjust + Screen.height * 0.5f, -cam.transform.position.z );
       Vector3 n = cam.ScreenToWorldPoint(v);
       return n;
     }
     return Vector3.zero;
   }
   
   // スクリーン座標系をNGUI座標系に変換
   public static Vector3 GetScrPosToNGUI( Vector3 pos )
   {
     float adjust = UIRoot.list[0].GetPixelSizeAdjustment(Screen.height);
     // Same as Get3DPosToNGUI but starts from screen pixels and needs no camera. On a 1280×720
     // screen, (0, 0) becomes (-640, -360) before scaling.
     Vector3 scr_pos = new Vector3(pos.x - Screen.width * 0.5f, pos.y - Screen.height * 0.5f, 0.0f );
     scr_pos.x *= adjust;
     scr_pos.y *= adjust;
     return scr_pos;
   }
   
   // NGUIのボタンを変更
   
   /// <summary>
   /// Sprite名のみ変更(同名のスプライトであること)
   /// </summary>
   public static void ChangeSprite(this UIButton self, string spriteName)
   {
     // All four states get the same name, so the button looks the same in every state.
     // SetState(state, true) reapplies the current state at once.
     self.normalSprite = spriteName;
     self.hoverSprite = spriteName;
     self.pressedSprite = spriteName;
     self.disabledSprite = spriteName;
     
     self.SetState(self.state, true);
   }
   
   /// <summary>
   /// Sprite名変更(同名のスプライトであること)+ターゲットのスプライト
   /// </summary>
   public static void ChangeSprite(this UIButton self, string spriteName, UISprite[] targetSprites)
   {
     // Each target sprite is renamed before the button's states are set. A null or empty array is
     // skipped.
     if (targetSprites != null && targetSprites.Length > 0)
     {
       foreach (var s in targetSprites)
       {
         s.spriteName = spriteName;
       }
     }
     
     self.normalSprite = spriteName;
     self.hoverSprite= spriteName;
     self.pressedSprite = spriteName;
     self.disabledSprite = spriteName;
   }

   public static void Snap(this UISprite self)
   {
     // Resizes the widget to the sprite's size in its atlas. Nothing changes when the atlas or the
     // named sprite is missing.
     if(self.atlas != null )
      {
        UISpriteData sprite_data = self.atlas.GetSprite(self.spriteName);
        if(sprite_data != null)
        {
          self.width = sprite_data.width;
          self.height = sprite_data.height;
        }
      }
   }
   
   // NGUILabelへのtoStringの挿入
   public static void SetNumToText(this UILabel label, int value)
   {
     label.text = value.ToString();
   }

   public static void SetNumToText(this UILabel label, long value)
   {
     label.text = value.ToString();
   }

   // Jsonから直接アトラスをロードする為用
   public static void LoadSpriteData (UIAtlas atlas, sysJson json)
   {
     if (json == null || atlas == null) return;
     // The existing sprite list is replaced, not merged. Each JSON key becomes a sprite name, and
     // its "frame" object supplies the rectangle and the four border values.
     atlas.spriteList = new List<UISpriteData>();
     
     foreach(var i in json.dict)
     {
       UISpriteData sprite = new UISpriteData();
       sprite.name = i.Key.ToString();
       sysJson sp = i.Value;
       
       sysJson frame = sp["frame"];
       int w = frame.GetFieldInt("w");
       int h = frame.GetFieldInt("h");
       sprite.x = frame.GetFieldInt("x");
       sprite.y = frame.GetFieldInt("y");
       sprite.width = w;
       sprite.height = h;
       sprite.borderLeft = frame.GetFieldInt("bl");
       sprite.borderRight = frame.GetFieldInt("br");
       sprite.borderBottom = frame.GetFieldInt("bb");
       sprite.borderTop= frame.GetFieldInt("bt");
       
       sysJson originalSize = sp ["sourceSize"];
       sysJson spriteSourceSize = sp ["spriteSourceSize"];
       
       if (spriteSourceSize != null && originalSize != null)
       {
         // The padding fields are read only for non-empty frames. The right and bottom padding
         // are the space left in sourceSize after the offset and the frame size.
         if(w > 0)
         {
           int paddingLeft = spriteSourceSize.GetFieldInt("x");
           // Example: sourceSize w = 100, spriteSourceSize x = 10 and frame w = 80 give
           // paddingLeft 10 and paddingRight 100 - (10 + 80) = 10.
           int paddingRight = originalSize.GetFieldInt("w") - (paddingLeft + w);
           
           sprite.paddingLeft = paddingLeft;
           sprite.paddingRight = paddingRight;
         }
         
         if(h > 0)
         {
           int paddingTop = spriteSourceSize.GetFieldInt("y");
           int paddingBottom = originalSize.GetFieldInt("h") - (paddingTop + h);

           sprite.paddingTop = paddingTop;
           sprite.paddingBottom = paddingBottom;
         }
       }
       
       atlas.spriteList.Add(sprite);
     }
     // Sprites end up ordered by name using String.CompareTo, which is culture-sensitive.
     atlas.spriteList.Sort(CompareSprites);
   }

   private static int CompareSprites (UISpriteData a, UISpriteData b)
   {
     return a.name.CompareTo(b.name);
   }
 }
