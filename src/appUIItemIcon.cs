/*
 * Drives an NGUI item icon made of a main sprite, an optional placeholder sprite, name and count
 * labels, the root's UIButton and an optional pop-up balloon found under a child named
 * "BalloonRoot". Callers first bind the parts with the SetMainSprite, SetEmptySprite, SetNameLabel
 * and SetNumLabel overloads, then show an item with SetId or SetItemData, or clear the icon with
 * SetEmpty. An id is resolved by trying the evolution, buildup and ticket tables in that order.
 * The matching record supplies the thumbnail sprite name and the name text, while the balloon is
 * filled from buildup records only. Setup sets the isValid flag and SetEmpty clears it.
 */
using UnityEngine;
using System;

public class appUIItemIcon
{
	/// <summary>
	/// Wraps a UISprite that may be null: Activate, Disactivate and SetSpriteName do nothing when
	/// no sprite was found, so an icon with a missing part can still be driven.
	/// </summary>
	private class SpriteExt
	{
		private UISprite sprite							= null;

		public SpriteExt(UISprite spr)
		{
			sprite = spr;
		}
		public UIAtlas Atlas
		{
			get
			{
				if (sprite == null) {
					return null;
				}
				return sprite.atlas;
			}
			set
			{
				sprite.atlas = value;
			}
		}
		public UISprite Sprite
		{
			get
			{
				return sprite;
			}
		}

		public void Activate()
		{
			if (sprite != null) {
				sprite.gameObject.SetActive(true);
			}
		}
		public void Disactivate()
		{
			if (sprite != null) {
				sprite.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Setting a name also re-activates the sprite, which undoes an earlier Disactivate from
		/// SetEmpty.
		/// </summary>
		public void SetSpriteName(string name)
		{
			if (sprite != null) {
				sprite.gameObject.SetActive(true);
				sprite.spriteName = name;
			}
		}
	}
	
	private GameObject m_Root											= null;

	private SpriteExt m_MainSprite										= null;
	private SpriteExt m_EmptySprite										= null;
	private UILabel m_NameLabel											= null;
	private UILabel m_NumLabel											= null;

	private UIButton m_Button											= null;

	private Balloon m_Balloon											= null;

	/// <summary>
	/// Sizing mode that Setup applies to the main sprite each time it runs; the one-argument
	/// constructor uses SIZE_SNAP.
	/// </summary>
	private Type m_Type													= Type.SIZE_SNAP;
	/// <summary>
	/// Read only in SIZE_CONST mode, and a zero vector there leaves the sprite's current size
	/// unchanged.
	/// </summary>
	private Vector2 m_ConstSize											= Vector3.zero;
	/// <summary>
	/// Put in front of every number written to the count label. It is applied only when text is
	/// written, so changing it does not update text already shown.
	/// </summary>
	private string m_NumPrefix											= string.Empty;

	/// <summary>
	/// Id of the item last shown through SetId; it is 0 after SetEmpty and after SetItemData picks
	/// a currency sprite.
	/// </summary>
	private int m_Id													= 0;

	/// <summary>
	/// Starts false and stays false until the first Setup.
	/// </summary>
	private bool m_IsValid												= false;

	/// <summary>
	/// The three constructors differ only in sizing mode. Each caches the root's UIButton, which
	/// may be null, and creates a Balloon only when a "BalloonRoot" object is found under the root.
	/// </summary>
	public appUIItemIcon(GameObject root)
	{
		m_Root = root;
		m_Button = root.GetComponent<UIButton>();
		m_Type = Type.SIZE_SNAP;
		GameObject objBalloon = GameObjectUtil.FindChildAll(root,"BalloonRoot",true);
		if(objBalloon!=null)
		{
			m_Balloon = new Balloon(objBalloon);
		}
	}
	public appUIItemIcon(GameObject root, Type type)
	{
		m_Root = root;
		m_Button = root.GetComponent<UIButton>();
		m_Type = type;
		GameObject objBalloon = GameObjectUtil.FindChildAll(root,"BalloonRoot",true);
		if(objBalloon != null)
		{
			m_Balloon = new Balloon(objBalloon);
		}
	}
	/// <summary>
	/// A size forces SIZE_CONST; for example, (96, 96) makes every sprite shown afterwards 96x96
	/// whatever its atlas size.
	/// </summary>
	public appUIItemIcon(GameObject root,Vector2 size)
	{
		m_Root = root;
		m_Button = root.GetComponent<UIButton>();
		m_Type = Type.SIZE_CONST;
		m_ConstSize = size;
		GameObject objBalloon = GameObjectUtil.FindChildAll(root,"BalloonRoot",true);
		if(objBalloon!=null)
		{
			m_Balloon = new Balloon(objBalloon);
		}
	}
	
	public bool isValid
	{
		get
		{
			return m_IsValid;
		}
	}
	public GameObject Root
	{
		get
		{
			return m_Root;
		}
	}

	/// <summary>
	/// Shows sprName on the main sprite, sizes it, mirrors the name into the button, hides the
	/// placeholder, refreshes the balloon and marks the icon valid. If no main sprite was bound,
	/// only the placeholder, the balloon and the flag change.
	/// </summary>
	private void Setup(string sprName)
	{
		if (m_MainSprite != null) {
			m_MainSprite.SetSpriteName(sprName);
			UISprite spr = m_MainSprite.Sprite;
			if (spr != null) {
				// SIZE_SNAP takes the size from the atlas entry through MakePixelPerfect.
				// SIZE_CONST truncates the stored floats, so (64.7, 64.2) becomes 64x64.
				if (m_Type ==Type.SIZE_SNAP) {
					spr.MakePixelPerfect ();
				} else if (m_Type == Type.SIZE_CONST && m_ConstSize.sqrMagnitude > 0f) {
					spr.width = (int)m_ConstSize.x;
					spr.height = (int)m_ConstSize.y;
				}
			}
			// Copying the name into every UIButton state keeps the button from swapping in a
			// different image on hover, press or disable.
			if (m_Button != null) {
				m_Button.normalSprite = sprName;
				m_Button.hoverSprite = sprName;
				m_Button.pressedSprite = sprName;
				m_Button.disabledSprite = sprName;
			}
		}

		if (m_EmptySprite != null) {
			m_EmptySprite.Disactivate();
		}

		// The card is looked up by m_Id, so SetId must store the id before calling Setup. For
		// currency icons m_Id is reset to 0.
		if(m_Balloon!=null)
		{
			// The result is cast with as, so an evolution id, a ticket id or an unknown id gives
			// null and the balloon clears its text and stars.
			m_Balloon.SetItem(GetItemParam(m_Id) as appItemParam.BuildupData);
		}


		// Set even when sprName is empty, which is what an id found in none of the tables
		// produces.
		m_IsValid = true;
	}
    /// <summary>
    /// Fixed sprite names for the three currency item types in SetItemData, which are shown without
    /// any table lookup.
    /// </summary>
    readonly string  ORB_SPRITE_NAME        = "orb02";
    readonly string  GOLD_SPRITE_NAME       = "item_coin01";
	readonly string	FRIEND_POINT_SPRITE_NAME= "item_friend_point";

	/// <summary>
	/// GetItemParam returns null for an id that is in none of the three tables, and then the name
	/// label is cleared.
	/// </summary>
	public void SetId(int id)
	{
		m_Id = id;
		appParamData paramData = GetItemParam(id);
		// GetSpriteNameFromParam returns an empty string for a null record, so Setup still runs
		// and marks the icon valid with a blank sprite name.
		Setup(GetSpriteNameFromParam(paramData));
		appUIUtil.SetLabelText(m_NameLabel,paramData != null ? paramData.GetName() : string.Empty);
	}
	/// <summary>
	/// The MONEY, COIN and FRIEND_POINT types map to fixed sprites and keep m_Id at 0, so their
	/// balloon is cleared and the name label keeps its previous text. Every other type goes through
	/// SetId with item_id.
	/// </summary>
	public void SetItemData(appNetworkElement.DataItem item)
	{
		m_Id = 0;
		switch((appCommonParam.ItemType)item.item_type)
		{
			case appCommonParam.ItemType.MONEY:
				Setup(ORB_SPRITE_NAME);
			break;
			case appCommonParam.ItemType.COIN:
				Setup(GOLD_SPRITE_NAME);
			break;
			case appCommonParam.ItemType.FRIEND_POINT:
				Setup(FRIEND_POINT_SPRITE_NAME);
			break;
			default:
				SetId(item.item_id);
			break;
		}
	}

	/// <summary>
	/// Activate and Deactivate toggle only the root. The bound parts keep their own active state,
	/// so a main sprite hidden by SetEmpty stays hidden after Activate.
	/// </summary>
	public void Activate()
	{
		if (m_Root != null) {
			m_Root.SetActive(true);
		}
	}
	public void Deactivate()
	{
		if (m_Root != null) {
			m_Root.SetActive(false);
		}
	}

	/// <summary>
	/// Searches below m_Root and does nothing when the root is null. If the lookup yields null, the
	/// wrapper holds null and later calls skip the sprite.
	/// </summary>
	public void SetMainSprite(string name)
	{
		if (m_Root != null) {
			SetMainSprite(GameObjectUtil.FindChildComponentAll<UISprite>(m_Root,name,true));
		}
	}
	/// <summary>
	/// Replaces the previous wrapper; the old sprite is neither deactivated nor detached.
	/// </summary>
	public void SetMainSprite(UISprite spr)
	{
		m_MainSprite = new SpriteExt(spr);
	}
	public void SetEmptySprite(string name)
	{
		if (m_Root != null) {
			SetEmptySprite(GameObjectUtil.FindChildComponentAll<UISprite>(m_Root,name,true));
		}
	}
	public void SetEmptySprite(UISprite spr)
	{
		m_EmptySprite = new SpriteExt(spr);
	}

	public void SetNameLabel (string name)
	{
		if (m_Root != null) {
			SetNameLabel(GameObjectUtil.FindChildComponentAll<UILabel>(m_Root,name,true));
		}
	}
	/// <summary>
	/// Labels are stored without a null-tolerant wrapper, so every method that uses them checks
	/// them for null itself.
	/// </summary>
	public void SetNameLabel(UILabel label)
	{
		m_NameLabel = label;
	}
	public void SetNumLabel (string name)
	{
		if (m_Root != null) {
			SetNumLabel(GameObjectUtil.FindChildComponentAll<UILabel>(m_Root,name,true));
		}
	}
	public void SetNumLabel(UILabel label)
	{
		m_NumLabel = label;
	}

	/// <summary>
	/// Hides the main sprite and both labels and shows the placeholder. The balloon and the
	/// button's state sprites keep the last item. The next Setup re-activates the main sprite, and
	/// SetNum or SetNumString re-activates the count label.
	/// </summary>
	public void SetEmpty()
	{
		m_Id = 0;
		if (m_MainSprite != null) {
			m_MainSprite.Disactivate();
		}
		if (m_EmptySprite != null) {
			m_EmptySprite.Activate();
		}
		if (m_NameLabel != null) {
			m_NameLabel.gameObject.SetActive(false);
		}
		if (m_NumLabel != null) {
			m_NumLabel.gameObject.SetActive(false);
		}

		m_IsValid = false;
	}

	public void SetNum(int value)
	{
		SetNum(value, true);
	}

	/// <summary>
	/// The long overload formats the number and goes through the string path, so the prefix applies
	/// the same way; with prefix "x" and 1200 the label reads "x1200".
	/// </summary>
	public void SetNum(long value)
	{
		SetNumString(value.ToString(), true);
	}

	/// <summary>
	/// With isActive false the text is still written but the label is hidden, so a later activation
	/// shows the current value.
	/// </summary>
	public void SetNum(int value, bool isActive)
	{
		if (m_NumLabel != null) {
			m_NumLabel.gameObject.SetActive(isActive);
			m_NumLabel.text = m_NumPrefix + value.ToString();
		}
	}

	public void SetNumString(string text)
	{
		SetNumString(text, true);
	}

	public void SetNumString(string text, bool isActive)
	{
		if (m_NumLabel != null) {
			m_NumLabel.gameObject.SetActive(isActive);
			m_NumLabel.text = m_NumPrefix + text;
		}
	}

	public void SetNumPrefix(string value)
	{
		m_NumPrefix = value;
	}

	/// <summary>
	/// The balloon methods do nothing when no "BalloonRoot" child was found.
	/// </summary>
	public void OpenBalloon()
	{
		if(m_Balloon!=null)
		{
			m_Balloon.PlayAnimOpen();
		}
	}
	public void CloseBalloon()
	{
		if(m_Balloon!=null)
		{
			m_Balloon.PlayAnimClose();
		}
	}

	public int GetId()
	{
		return m_Id;
	}


	public enum Type : int
	{
		SIZE_SNAP = 0,	// atlasの座標からスナップさせる
		SIZE_CONST,		// 指定した固定サイズから変更しない
	}
	
    /// <summary>
    /// Returns the first match in the order evolution, buildup, ticket, so an id found in more than
    /// one table resolves to the earliest of them. Returns null when no table has the id.
    /// </summary>
    private appParamData GetItemParam(int id)
	{
		appParamData paramData = null;

		appItemParam.EvolutionData evolutionData = appItemParam.GetEvolutionData(id);
		if(evolutionData!=null)
		{
			paramData = evolutionData;
		}
		else
		{
			appItemParam.BuildupData buildupData = appItemParam.GetBuildupData(id);
			if(buildupData!=null)
			{
				paramData = buildupData;
			}
			else
			{
				appItemParam.TicketData ticketData = appItemParam.GetTicketData(id);
				if(ticketData!=null)
				{
					paramData = ticketData;
				}
			}
		}
		return paramData;
	}


	/// <summary>
	/// Uses as-casts in the same order to reach each type's GetUiThumbnail. A null record or any
	/// other appParamData subtype gives string.Empty.
	/// </summary>
	private string GetSpriteNameFromParam(appParamData paramData)
	{
		string spriteName = string.Empty;

		appItemParam.EvolutionData param0 = paramData as appItemParam.EvolutionData;
		if(param0!=null)
		{
			spriteName = param0.GetUiThumbnail();
		}
		else
		{
			appItemParam.BuildupData param1 = paramData as appItemParam.BuildupData;
			if(param1!=null)
			{
				spriteName = param1.GetUiThumbnail();
			}
			else
			{
				appItemParam.TicketData param2 = paramData as appItemParam.TicketData;
				if(param2!=null)
				{
					spriteName = param2.GetUiThumbnail();
				}
			}
		}
		return spriteName;
	}
	
	/// <summary>
	/// Pop-up detail panel that shows a buildup item's name, description, one stat line and a row
	/// of rarity stars. Initialize gathers the child parts, builds the star row and sorts the
	/// root's tweens by tweenGroup. SetItem fills the text and stars. PlayAnimOpen and
	/// PlayAnimClose first flip the panel toward the centre of the screen and then replay their
	/// tweens.
	/// </summary>
	private class Balloon
	{
		/// <summary>
		/// Tween group numbers that Initialize uses to sort tweens into the open and close lists;
		/// tweens in any other group are ignored.
		/// </summary>
		protected readonly int OPEN_ANIM		= 100;
        protected readonly int CLOSE_ANIM		= 110;
        protected readonly string OBJECT_NAME_CONNECTOR			= "Connector";
        protected readonly string OBJECT_NAME_BALLOON			= "Balloon";
        protected readonly string OBJECT_NAME_LABEL_NAME		= "LabelName";
        protected readonly string OBJECT_NAME_LABEL_DESC		= "LabelDesc";
		protected readonly string OBJECT_NAME_LABEL_STATUS		= "LabelStatus";
		protected readonly string OBJECT_NAME_SPRITE_RARITY		= "SpriteRarity";

        /// <summary>
        /// Number of star sprites kept in the rarity grid, named SpriteRarity00 to SpriteRarity05.
        /// </summary>
        protected const int RARITY_MAX                          = 6;

        protected GameObject m_Root                             = null;

        protected GameObject m_ObjectConnector                  = null;
        protected GameObject m_ObjectBalloon                    = null;

        protected UILabel m_LabelName                           = null;
        protected UILabel m_LabelDesc                           = null;
		protected UILabel m_LabelStatus							= null;
		protected UIGrid m_RootGridRarity						= null;
        protected UISprite m_SpriteRarity                       = null;
		
        /// <summary>
        /// Filled by Initialize, which appends to these lists without clearing them.
        /// </summary>
        protected System.Collections.Generic.List<UITweener> m_OpenTweenList     = new System.Collections.Generic.List<UITweener>();
        protected System.Collections.Generic.List<UITweener> m_CloseTweenList    = new System.Collections.Generic.List<UITweener>();

		// constructor
		public Balloon(GameObject root)
		{
			Initialize(root);
		}
		public Balloon(GameObject root,
						string connectorObjName,
						string balloonObjName, 
						string nameObjName,
						string descObjName,
						string statusObjName,
						string rarityObjName)
		{
			Initialize(root, connectorObjName, balloonObjName, nameObjName, descObjName, statusObjName, rarityObjName);
		}

        // initialize //
        public void Initialize(GameObject root)
        {
            // Looks up every part by its fixed object name. With a null root every part stays null
            // and the final overload collects no tweens.
            GameObject objConnector                     = null;
            GameObject objBalloon                       = null;
            UILabel labelName                           = null;
            UILabel labelDesc                           = null;
			UILabel labelStatus							= null;
            UISprite spriteRarity                       = null;
            if(root!=null)
            {
                objConnector = GameObjectUtil.FindChildAll(root, OBJECT_NAME_CONNECTOR, true);
                objBalloon   = GameObjectUtil.FindChildAll(root, OBJECT_NAME_BALLOON, true);
                labelName    = GameObjectUtil.FindChildComponentAll<UILabel>(root, OBJECT_NAME_LABEL_NAME, true);
                labelDesc    = GameObjectUtil.FindChildComponentAll<UILabel>(root, OBJECT_NAME_LABEL_DESC, true);
                labelStatus  = GameObjectUtil.FindChildComponentAll<UILabel>(root, OBJECT_NAME_LABEL_STATUS, true);
                spriteRarity = GameObjectUtil.FindChildComponentAll<UISprite>(root, OBJECT_NAME_SPRITE_RARITY, true);
            }
            Initialize(root, objConnector, objBalloon, labelName, labelDesc, labelStatus, spriteRarity);
        }
        /// <summary>
        /// For the connector, balloon, name, description and rarity parts, a null or empty name
        /// leaves that part null.
        /// </summary>
        public void Initialize(GameObject root,
                                string connectorObjName,
                                string balloonObjName, 
                                string nameObjName,
                                string descObjName,
								string statusObjName,
								string rarityObjName)
        {
            GameObject objConnector                     = null;
            GameObject objBalloon                       = null;
            UILabel labelName                           = null;
			UILabel labelDesc							= null;
			UILabel labelStatus							= null;
            UISprite spriteRarity                       = null;
            if(root!=null)
            {
                if(!string.IsNullOrEmpty(connectorObjName))
                {
                    objConnector = GameObjectUtil.FindChildAll(root, connectorObjName, true);
                }
                if(!string.IsNullOrEmpty(balloonObjName))
                {
                    objBalloon = GameObjectUtil.FindChildAll(root, balloonObjName, true);
                }
                if(!string.IsNullOrEmpty(nameObjName))
                {
                    labelName = GameObjectUtil.FindChildComponentAll<UILabel>(root, nameObjName, true);
                }
                if(!string.IsNullOrEmpty(descObjName))
                {
                    labelDesc = GameObjectUtil.FindChildComponentAll<UILabel>(root, descObjName, true);
                }
                if(!string.IsNullOrEmpty(statusObjName))
                {
                    labelStatus = GameObjectUtil.FindChildComponentAll<UILabel>(root, statusObjName, true);
                }
				labelStatus = GameObjectUtil.FindChildComponentAll<UILabel>(root, OBJECT_NAME_LABEL_STATUS, true);
                if(!string.IsNullOrEmpty(rarityObjName))
                {
                    spriteRarity = GameObjectUtil.FindChildComponentAll<UISprite>(root, rarityObjName, true);
                }
            }
            Initialize(root, objConnector, objBalloon, labelName, labelDesc, labelStatus, spriteRarity);
        }
        public void Initialize(GameObject root,
                                GameObject objectConnector,
                                GameObject objectBalloon, 
                                UILabel labelName,
								UILabel labelDesc,
                                UILabel labelStatus,
                                UISprite spriteRarity)
        {
            m_Root                      = root;
            m_ObjectConnector           = objectConnector;
            m_ObjectBalloon             = objectBalloon;
            m_LabelName                 = labelName;
			m_LabelDesc					= labelDesc;
			m_LabelStatus				= labelStatus;
            m_SpriteRarity              = spriteRarity;

            // Builds the star row once. The rarity sprite's parent must carry a UIGrid, and every
            // other child of that grid is destroyed. The sprite is then renamed SpriteRarity00 and
            // cloned as SpriteRarity01 to SpriteRarity05, which is how SetRarity finds the stars
            // by name.
            if(m_SpriteRarity!=null)
            {
                Transform parentTransform = m_SpriteRarity.transform.parent;
                if(parentTransform != null)
                {
                    m_RootGridRarity = parentTransform.gameObject.GetComponent<UIGrid>();
                    if(m_RootGridRarity != null)
                    {
                        int childCount = m_RootGridRarity.transform.childCount;
                        // GameObject.Destroy is deferred to the end of the frame, so childCount
                        // and the GetChild indices stay stable while this loop runs.
                        if(childCount > 1)
                        {
                            for(int i=0; i<childCount; i++)
                            {
                                Transform childTransform = m_RootGridRarity.transform.GetChild(i);
                                if(childTransform!=null)
                                {
                                    if(m_SpriteRarity.gameObject!=childTransform.gameObject)
                                    {
                                        // MEMO : Spriteは削除する
                                        GameObject.Destroy(childTransform.gameObject);
                                    }
                                }
                            }
                        }
                        for(int i=0; i<RARITY_MAX; i++)
                        {
                            if(i==0)
                            {
                                m_SpriteRarity.gameObject.name = OBJECT_NAME_SPRITE_RARITY + i.ToString("00");
                            }
                            else
                            {
                                // Each clone is put under the grid with zero local position and
                                // unit scale and starts hidden; only the template keeps its own
                                // active state until SetRarity runs.
                                GameObject objSprite = GameObject.Instantiate(m_SpriteRarity.gameObject) as GameObject;
                                if(objSprite!=null)
                                {
                                    objSprite.transform.parent = m_RootGridRarity.transform;
                                    objSprite.transform.localPosition = Vector3.zero;
                                    objSprite.transform.localScale = Vector3.one;
                                    objSprite.name = OBJECT_NAME_SPRITE_RARITY + i.ToString("00");

                                    UISprite sprite = objSprite.GetComponent<UISprite>();
                                    if(sprite!=null)
                                    {
                                        if(sprite.gameObject.activeSelf == true)
                                        {
                                            sprite.gameObject.SetActive(false);
                                        }
                                    }
                                }
                            }
                        }
                        m_RootGridRarity.Reposition();
                    }
                }
            }

            if(m_Root!=null)
            {
                // Passing true includes inactive objects, so tweens on a hidden balloon are still
                // collected, along with any tweens on the root itself.
                UITweener[] uiTweeners = m_Root.GetComponentsInChildren<UITweener>(true);
                for(int i=0; i<uiTweeners.Length; i++)
                {
                    if(uiTweeners[i].tweenGroup == OPEN_ANIM)
                    {
                        m_OpenTweenList.Add(uiTweeners[i]);
                    }
                    else if(uiTweeners[i].tweenGroup == CLOSE_ANIM)
                    {
                        m_CloseTweenList.Add(uiTweeners[i]);
                    }
                }
            }
        }

        // item data setup //
        public void SetItem(long itemId)
        {
            // The id overloads look in the buildup table only, so other item kinds clear the
            // balloon.
            appItemParam.BuildupData itemData = appItemParam.GetBuildupData(itemId);
            SetItem(itemData);
        }
        public void SetItem(string itemId)
        {
            appItemParam.BuildupData itemData = appItemParam.GetBuildupData(itemId);
            SetItem(itemData);
        }
        /// <summary>
        /// Shows only the first positive stat in the order attack, hp, speed, exp. Stats are stored
        /// in thousandths and truncated: a power of 2500 shows "+2", and a power below 1000 falls
        /// through to the next stat. A null item clears the text and stars.
        /// </summary>
        public void SetItem(appItemParam.BuildupData itemData)
        {
            if(itemData!=null)
            {
                string str = itemData.GetName();
                SetName(str);

                str = itemData.GetDesc();
                SetDesc(str);

				appMessageParam.MessageSet messageSet = appMessageParam.GetMessageSet(appMessageParam.Category.UI,"Unit","Params");
				// If the message set is missing, the status label keeps its old text while the
				// name, description and stars still update.
				if(messageSet != null)
				{
					str = string.Empty;
					long unit = 0;
					unit = (int)(itemData.GetPow() * 0.001f);
					if(unit>0)
					{
						str = messageSet.GetString("attack") + "：+" + unit.ToString();
					}
					if(string.IsNullOrEmpty(str))
					{
						unit = (int)(itemData.GetLife() * 0.001f);
						if(unit>0)
						{
							str = messageSet.GetString("hp") + "：+" + unit.ToString();
						}
					}
					if(string.IsNullOrEmpty(str))
					{
						unit = (int)(itemData.GetSpeed() * 0.001f);
						if(unit>0)
						{
							str = messageSet.GetString("speed") + "：+" + unit.ToString();
						}
					}
					if(string.IsNullOrEmpty(str))
					{
						// Exp is shown unscaled and without the plus sign; an exp of 300 shows the
						// "exp" text followed by "：300".
						unit = itemData.GetExp();
						if(unit>0)
						{
							str = messageSet.GetString("exp") + "：" + unit.ToString();
						}
					}
					SetStatus(str);
				}

                // A rarity of 3 shows SpriteRarity00 to SpriteRarity02 and hides the other three.
                SetRarity(itemData.GetRarity());
            }
            else
            {
                SetName(string.Empty);
                SetDesc(string.Empty);
                SetStatus(string.Empty);
                SetRarity(0);
            }
        }

        /// <summary>
        /// The name, description and status setters turn null into an empty string and skip a label
        /// that was not found.
        /// </summary>
        private void SetName(string name)
        {
            if(string.IsNullOrEmpty(name))
            {
                name = string.Empty;
            }
            if(m_LabelName!=null)
            {
                m_LabelName.text = name;
            }
        }
        private void SetDesc(string desc)
        {
            if(string.IsNullOrEmpty(desc))
            {
                desc = string.Empty;
            }
            if(m_LabelDesc!=null)
            {
                m_LabelDesc.text = desc;
            }
        }
        private void SetStatus(string status)
        {
            if(string.IsNullOrEmpty(status))
            {
                status = string.Empty;
            }
            if(m_LabelStatus!=null)
            {
                m_LabelStatus.text = status;
            }
        }
        /// <summary>
        /// Star i is shown when i &lt; rarity, so a rarity of 0 or below hides every star and a
        /// rarity of 6 or more shows all six. SetActive is called only when the state changes, and
        /// the grid is repositioned afterwards.
        /// </summary>
        private void SetRarity(int rarity)
        {
            if(m_RootGridRarity!=null)
            {
                for(int i=0; i<RARITY_MAX; i++)
                {
                    string objName = OBJECT_NAME_SPRITE_RARITY + i.ToString("00");
                    UISprite sprite = GameObjectUtil.FindChildComponentAll<UISprite>(m_RootGridRarity.gameObject, objName, true);
                    if(sprite!=null)
                    {
                        bool isActive = false;
                        if(i < rarity)
                        {
                            isActive = true;
                        }
                        if(sprite.gameObject.activeSelf != isActive)
                        {
                            sprite.gameObject.SetActive(isActive);
                        }
                    }
                }
                m_RootGridRarity.Reposition();
            }
        }

        // animation //
        public void PlayAnimOpen()
        {
            ResetCurrentDirection();
            for(int i=0; i<m_OpenTweenList.Count; i++)
            {
                if(m_OpenTweenList[i].tweenGroup == OPEN_ANIM)
                {
                    m_OpenTweenList[i].ResetToBeginning();
                    m_OpenTweenList[i].PlayForward();
                }
            }
        }
        public void PlayAnimClose()
        {
            ResetCurrentDirection();
            for(int i=0; i<m_CloseTweenList.Count; i++)
            {
                if(m_CloseTweenList[i].tweenGroup == CLOSE_ANIM)
                {
                    m_CloseTweenList[i].ResetToBeginning();
                    m_CloseTweenList[i].PlayForward();
                }
            }
        }

        private enum OpenDirectionType : int
        {
            LEFT = 0,
            RIGHT = 1,
        }
        /// <summary>
        /// Static, so the camera found by the first Balloon to open is shared by every Balloon
        /// afterwards. Unity's null comparison treats a destroyed camera as null, which triggers a
        /// new lookup.
        /// </summary>
        private static Camera m_CurrentCamera = null;
        /// <summary>
        /// Takes the viewport x of the root, from 0 at the left edge to 1 at the right, using a
        /// camera on an ancestor, else the first camera under the UIRoot, else Camera.main. At x
        /// 0.3 the factor is 1, so the connector and body move to +|x| and the connector turns
        /// 180°. At x 0.7 they move to −|x| with no rotation. Using the absolute value gives the
        /// same result however many times this runs.
        /// </summary>
        private void ResetCurrentDirection()
        {
            Vector3 worldToViewpoint = m_Root.transform.position;
            if(m_CurrentCamera==null)
            {
                m_CurrentCamera = m_Root.GetComponentInParent<Camera>();
                if(m_CurrentCamera==null)
                {
                    UIRoot uiRoot = m_Root.GetComponentInParent<UIRoot>();
                    if(uiRoot!=null)
                    {
                        m_CurrentCamera = uiRoot.GetComponentInChildren<Camera>();
                    }
                }
            }
            if(m_CurrentCamera!=null)
            {
                worldToViewpoint = m_CurrentCamera.WorldToViewportPoint(worldToViewpoint);
            }
            else
            {
                worldToViewpoint = Camera.main.WorldToViewportPoint(worldToViewpoint);
            }

            // 画面の左に行くか、右に行くかの判断基準
            float directionFactor = worldToViewpoint.x < 0.5f ? 1f : -1f;

            if(m_ObjectConnector!=null)
            {
                Vector3 connectorPosition = m_ObjectConnector.transform.localPosition;
                connectorPosition.x = Mathf.Abs(connectorPosition.x) * directionFactor;
                m_ObjectConnector.transform.localPosition = connectorPosition;
                if(directionFactor < 0f)
                {
                    m_ObjectConnector.transform.localRotation = Quaternion.Euler(Vector3.zero);
                }
                else
                {
                    m_ObjectConnector.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));
                }
            }

            if(m_ObjectBalloon!=null)
            {
                Vector3 balloonPosition = m_ObjectBalloon.transform.localPosition;
                balloonPosition.x = Mathf.Abs(balloonPosition.x) * directionFactor;
                m_ObjectBalloon.transform.localPosition = balloonPosition;
            }
        }
	}
}
