/*
 * Drives the deck selection screen used both to organize teams and to pick a team before a quest.
 * It loads a prefab, clones one team card per deck into a horizontal scroll strip, and fills each
 * card from the player's deck data plus an optional rented buddy. The outer view runs a state
 * machine: load, open and main, plus substates for the leader detail window, password entry,
 * tutorials, the leader swap animation and the quest confirm view. Button events are routed to
 * handlers that read deck and character indexes stored on the buttons. Nested classes wrap the UI
 * tree: UIDeckSelectView owns the cards, page dots and start buttons, each UITeam owns its UIChara
 * slots, UILeaderInfo drives the popup, and UIAnimation moves a slot during a swap. m_DeckList and
 * m_CurrentDeckIndex are the shared state; for three quest types a record deck sits at list
 * position 0, so list positions and saved deck indexes differ by one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class appHomeDeckSelectView : sysViewBase {
  /// <summary>
  /// Selects which controls appear. ORGANIZE and QUEST_AUTOLAP hide the start and rental buttons.
  /// Only QUEST_AUTOLAP shows the lap setting and auto-play buttons, and only the two MULTI values
  /// show the password panel. The constructor and SetupObjects add a record deck only for
  /// QUEST_SOLO, QUEST_MULTI_HOST and QUEST_AUTOLAP, so ORGANIZE and QUEST_MULTI_GUEST lists hold
  /// own decks only.
  /// </summary>
  public enum ViewType {
    ORGANIZE = 0,
    QUEST_SOLO,
    QUEST_MULTI_HOST,
    QUEST_MULTI_GUEST,
    QUEST_AUTOLAP,
  }

  /// <summary>
  /// Screen-wide part of the UI: one UITeam per deck list entry, one page dot per deck, the shared
  /// leader detail window, and the start, lap and quest labels. It keeps no deck data of its own;
  /// the outer view passes the list and the current list position into Setup and OnCenter each
  /// time.
  /// </summary>
  private class UIDeckSelectView {
    private struct Password {
      public GameObject root;
      public GameObject lockOn;
      public GameObject lockOff;
      public UILabel message;
      public UILabel number;
    }

    private struct Point {
      public GameObject on;
      public GameObject off;
    }

    private UILabel m_QuestName = null;
    private UIButton m_BtnStart = null;
    private UIButton m_BtnLapSetting = null;
    private GameObject m_BtnAutoLap = null;
    private UILabel m_DeckIndex = null;
    private UILabel m_StartMsg = null;
    private appHomeDeckSelectView.UILeaderInfo m_LeaderInfo = null;
    private UIScrollViewExt m_ScrollView = null;
    private UIWrapContent m_WrapContent = null;

    private appHomeDeckSelectView.UITeam[] m_Teams = new appHomeDeckSelectView.UITeam[0];
    private Password m_Password = new Password();
    private Point[] m_Points = new Point[0];
    /// <summary>
    /// Tint for the password caption and digits while the room lock is on; SetPassword falls back
    /// to gray when it is off.
    /// </summary>
    private readonly Color PASSWORD_ENABLE_COLOR = new Color (1.0f, 0.8627451f, 0.0f);

    /// <summary>
    /// Looks up every widget by child name under root, so the Team01..TeamNN cards must already
    /// exist; the outer view clones them in CloneObjects before it constructs this object. deckNum
    /// sizes both the team array and the page-dot array. A child that is not found leaves its field
    /// null, and the setters below check each field before touching it.
    /// </summary>
    public UIDeckSelectView(GameObject root, int deckNum, ViewType type) {
      //########## Strings ##########
      UILabel titleLabel = GameObjectUtil.FindChildComponentAll<UILabel>(root, "TitleLabel");
      if (titleLabel != null) {
        // The same prefab serves both modes, so the title text key is chosen here: "title_unit"
        // for ORGANIZE, "title_quest" for every quest type.
        string tableKey = type == ViewType.ORGANIZE ? "title_unit" : "title_quest";
        string text = appMessageParam.GetString (appMessageParam.Category.UI, "Unit", "DeckSelect", tableKey);
        appUIUtil.SetLabelText (titleLabel, text);
      }

      //########## Teams ##########
      m_Teams = new appHomeDeckSelectView.UITeam[deckNum];
      for (int i = 0; i < m_Teams.Length; ++i) {
        // Card names are one-based and two-digit, so list position 0 maps to Team01 and position
        // 11 to Team12, matching the names CloneObjects gives the copies.
        m_Teams[i] = new appHomeDeckSelectView.UITeam(
            GameObjectUtil.FindChildAll(root, "Team" + (i + 1).ToString("00")), type);
      }

      //########## Others ##########
      m_QuestName = GameObjectUtil.FindChildComponentAll<UILabel>(root, "MissionLabel");
      m_BtnAutoLap = GameObjectUtil.FindChildAll(root, "Btn_AutoPlay");
      m_BtnStart = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_Start");
      if (m_BtnStart != null) {
        m_StartMsg = GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnStart.gameObject, "StartLabel");
      }
      m_BtnLapSetting = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_LapSetting");

      //########## Password ##########
      GameObject passRoot = GameObjectUtil.FindChildAll(root, "Password");
      if (passRoot != null) {
        m_Password.root = passRoot;
        m_Password.lockOn = GameObjectUtil.FindChildAll(passRoot, "LockOn");
        m_Password.lockOff = GameObjectUtil.FindChildAll(passRoot, "LockOff");
        m_Password.message = GameObjectUtil.FindChildComponentAll<UILabel>(passRoot, "PasswordLabel");
        m_Password.number = GameObjectUtil.FindChildComponentAll<UILabel>(passRoot, "PasswordFrameLabel");
      }

      //########## Points ##########
      m_Points = new Point[deckNum];
      GameObject pointObj = GameObjectUtil.FindChildAll(root, "Point");
      if (pointObj != null) {
        // The Point template is duplicated once per deck, and each copy is renamed Point01,
        // Point02 and so on under the template's parent. If the template is missing, m_Points
        // keeps deckNum default entries whose null on/off objects SetPointIndex skips.
        GameObject[] objs = appUIUtil.DuplicateObject(pointObj, deckNum);
        for (int i = 0; i < objs.Length; ++i) {
          appUIUtil.GameObjectInitialize(objs[i], pointObj.transform.parent, "Point" + (i + 1).ToString("00"));
          m_Points[i].on = GameObjectUtil.FindChildAll(objs[i], "On");
          m_Points[i].off = GameObjectUtil.FindChildAll(objs[i], "Off");
        }
      }

      //########## Deck ##########
      GameObject deckObj = GameObjectUtil.FindChildAll(root, "CurrentDeck");
      if (deckObj != null) {
        m_DeckIndex = GameObjectUtil.FindChildComponentAll<UILabel>(deckObj, "Label");
      }

      //########## Leader Info ##########
      m_LeaderInfo = new appHomeDeckSelectView.UILeaderInfo(GameObjectUtil.FindChildAll(root, "LeaderDetailWindow"));

      //########## Scroll Position ##########
      m_ScrollView = GameObjectUtil.FindChildComponentAll<UIScrollViewExt>(root, "ScrollView");
      // The Grid's item size is the width of one card. SetScrollMoveRelative multiplies it to
      // scroll by whole cards, so both lookups must succeed for that method to do anything.
      m_WrapContent = m_ScrollView != null ? GameObjectUtil.FindChildComponentAll<UIWrapContent>(m_ScrollView.gameObject, "Grid") : null;
    }

    public UILeaderInfo leaderInfo {
      get { return m_LeaderInfo; }
    }

    /// <summary>
    /// Releases each team's character icons and then the leader window icon.
    /// </summary>
    public void Release() {
      for (int i = 0; i < m_Teams.Length; ++i) {
        m_Teams[i].Release();
      }
      m_LeaderInfo.Release();
    }

    /// <summary>
    /// Refreshes every card and the screen-level controls. Cards beyond list.Count are left as they
    /// were. currentIndex is a deck list position, not a saved deck index, and the deck label reads
    /// list[currentIndex] directly.
    /// </summary>
    public void Setup(List<Deck> list, appPlayerPrefs.BuddyInfo buddy, ViewType type, int currentIndex, string questId) {
      for (int i = 0; i < m_Teams.Length; ++i) {
        if (i < list.Count) {
          m_Teams[i].Setup(list[i], buddy, type);
        }
      }

      if (m_BtnAutoLap != null) {
        m_BtnAutoLap.SetActive(type == ViewType.QUEST_AUTOLAP);
      }

      // The start and lap buttons are enabled only when the current entry exists, has deck data
      // and has at least one valid member. For example, an empty record deck at position 0
      // disables both.
      bool isValid = currentIndex >= 0 && currentIndex < list.Count && (list[currentIndex].deckParam != null) && (list[currentIndex].deckParam.GetValidMemberCount() > 0);
      if (m_BtnStart != null) {
        // The start button appears for QUEST_SOLO and both multiplayer types. AUTOLAP replaces it
        // with the lap setting button, and ORGANIZE shows neither.
        m_BtnStart.gameObject.SetActive(type != ViewType.ORGANIZE && type != ViewType.QUEST_AUTOLAP);
        m_BtnStart.isEnabled = isValid;
      }
      if (m_BtnLapSetting != null) {
        m_BtnLapSetting.gameObject.SetActive(type == ViewType.QUEST_AUTOLAP);
        m_BtnLapSetting.isEnabled = isValid;
      }

      // The passcode and lock state are read from player prefs on every Setup, so the panel
      // reflects edits made in the password view.
      SetPassword(appPlayerPrefs.multiRoomPasscode, type, appPlayerPrefs.multiRoomPassEnable);
      SetPointIndex(currentIndex);
      SetDeckIndex(list[currentIndex], appPlayerPrefs.ownDeckNum);

      appStageParam.QuestData quest = appStageParam.GetQuestData(questId);
      string name = (quest != null) ? quest.GetName () : string.Empty;
      appUIUtil.SetLabelText(m_QuestName, name);

      if (m_QuestName != null) {
        // The quest name is shown for solo, host and auto-lap, and hidden for ORGANIZE and for a
        // multiplayer guest.
        m_QuestName.gameObject.SetActive(type != ViewType.ORGANIZE && type != ViewType.QUEST_MULTI_GUEST);
      }
    }

    /// <summary>
    /// Clamps the passcode to 0..999 and shows it as three digits: 7 becomes "007", 1234 becomes
    /// "999" and a negative value becomes "000". The panel is visible only for the two multiplayer
    /// types. isActive picks which lock icon is shown and whether the caption and digits use the
    /// enable color or gray.
    /// </summary>
    public void SetPassword(int value, appHomeDeckSelectView.ViewType type, bool isActive) {
      const bool lockOn = true;
      value = Mathf.Clamp(value, 0, 999);

      appUIUtil.SetLabelText(m_Password.number, value.ToString("000"));

      if (m_Password.root != null) {
        m_Password.root.SetActive((type == appHomeDeckSelectView.ViewType.QUEST_MULTI_HOST || type  == appHomeDeckSelectView.ViewType.QUEST_MULTI_GUEST));
      }
      if (m_Password.lockOn != null) {
        m_Password.lockOn.SetActive(isActive == lockOn);
      }
      if (m_Password.lockOff != null) {
        m_Password.lockOff.SetActive(!isActive);
      }
      Color color = isActive ? PASSWORD_ENABLE_COLOR : Color.gray;
      if (m_Password.message != null) {
        m_Password.message.color = color;
      }
      if (m_Password.number != null) {
        m_Password.number.color = color;
      }
    }

    /// <summary>
    /// Lights exactly one dot when currentIndex is in range and switches every dot off when it is
    /// -1 or past the end.
    /// </summary>
    public void SetPointIndex(int currentIndex) {
      for (int i = 0; i < m_Points.Length; ++i) {
        if (m_Points[i].on != null) {
          m_Points[i].on.SetActive(i == currentIndex);
        }
        if (m_Points[i].off != null) {
          m_Points[i].off.SetActive(i != currentIndex);
        }
      }
    }

    /// <summary>
    /// The record deck shows a fixed message. Own decks show a one-based position over the total:
    /// deck.index 2 with deckLength 5 gives "3 / 5". The callers pass ownDeckNum, so the total
    /// excludes the record entry.
    /// </summary>
    public void SetDeckIndex(appHomeDeckSelectView.Deck deck, int deckLength) {
      string text = string.Empty;
      if (deck.isRecord) {
        text = appMessageParam.GetString (appMessageParam.Category.UI, "Unit", "DeckSelect", "record");
      } else {
        text = (deck.index + 1).ToString() + " / " + deckLength.ToString();
      }
      appUIUtil.SetLabelText(m_DeckIndex, text);
    }

    /// <summary>
    /// Moves the scroll view left by count card widths; for example, count 3 with an item size of
    /// 600 shifts it 1800 units. The outer view calls this once on first open so the selected list
    /// position sits under the center.
    /// </summary>
    public void SetScrollMoveRelative(int count) {
      if (m_ScrollView != null && m_WrapContent != null) {
        m_ScrollView.MoveRelative(m_WrapContent.itemSize * Vector3.left * count);
      }
    }

    public void DisableRentalButtons() {
      for (int i = 0; i < m_Teams.Length; ++i) {
        m_Teams[i].DisableRentalButtons();
      }
    }

    public void RefreshRentalButtons() {
      for (int i = 0; i < m_Teams.Length; ++i) {
        m_Teams[i].RefreshRentalButtons();
      }
    }

    /// <summary>
    /// Called when the scroll view settles on a card. Unlike Setup, it only updates the dots, the
    /// deck label, the button enablement and the start label text. The start label switches to the
    /// "start_record" text while the record deck is centered.
    /// </summary>
    public void OnCenter(appHomeDeckSelectView.Deck deck, int index, int deckLength) {
      SetPointIndex(index);
      SetDeckIndex(deck, deckLength);
      bool isValid = deck.deckParam.GetValidMemberCount() > 0;
      if (m_BtnStart != null) {
        m_BtnStart.isEnabled = isValid;
      }
      if (m_BtnLapSetting != null) {
        m_BtnLapSetting.isEnabled = isValid;
      }

      string tableKey = deck.isRecord ? "start_record" : "start";
      string txt = appMessageParam.GetString (appMessageParam.Category.UI, "Unit", "DeckSelect", tableKey);
      appUIUtil.SetLabelText(m_StartMsg, txt);
    }

    /// <summary>
    /// Each frame this advances every card's icon loading and leader-ability marquee, and the
    /// popup's icon.
    /// </summary>
    public void Update(float deltaTime) {
      for (int i = 0; i < m_Teams.Length; ++i) {
        m_Teams[i].Update(deltaTime);
      }
      m_LeaderInfo.Update();
    }

    /// <summary>
    /// Maps the centered card back to its list position by object identity, returning -1 when no
    /// team root matches.
    /// </summary>
    public int GetCurrentIndex(GameObject center) {
      for (int i = 0; i < m_Teams.Length; ++i) {
        if (m_Teams[i].rootObject == center) {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Returns null outside 0..Length-1, so arrow and leader-info handlers can ignore stale
    /// indexes.
    /// </summary>
    public appHomeDeckSelectView.UITeam GetTeam(int index) {
      return (0 <= index && index < m_Teams.Length ) ? m_Teams[index] : null;
    }

    /// <summary>
    /// True only when every team reports its first MEMBER_MAX slot icons ready. The load and open
    /// state machines poll this before they show the screen.
    /// </summary>
    public bool IsIconSetuped() {
      for (int i = 0; i < m_Teams.Length; ++i) {
        if (!m_Teams[i].IsIconSetuped()) {
          return false;
        }
      }
      return true;
    }
  }

  /// <summary>
  /// One deck card: four character slots, the leader ability marquee, team luck, life and speed,
  /// per-attribute attack totals, and the rental and own-unit buttons. It remembers its view type
  /// and whether a buddy is shown, so the rental buttons can be hidden during a leader swap and
  /// restored afterwards.
  /// </summary>
  private class UITeam {
    public const int MEMBER_MAX = 4;
    /// <summary>
    /// Marquee speed in panel units per second; UpdateLeaderAbility multiplies it by the frame's
    /// delta time.
    /// </summary>
    private const float LEADER_ABILITY_SCROLL_SPEED = 60.0f;

    private struct Power {
      public appCommonParam.AttrType attribute;
      public float value;
    }

    private struct UIAttribute {
      public GameObject root;
      public UILabel power;
    }

    private GameObject m_Root = null;
    private UILabel m_BraveBall = null;
    private UILabel m_LeaderAbility = null;
    private UIPanel m_LeaderAbilityPanel = null;
    private appUILuckIcon m_TeamLuck = null;
    private UIGrid m_TeamLuckGrid = null;
    private UILabel m_TeamLife = null;
    private UILabel m_TeamSpeed = null;
    private UIGrid m_PowersGrid = null;

    private GameObject m_BtnRental = null;
    private GameObject m_BtnOwn = null;
    private UIButton m_BtnLeaderInfo = null;
    private UILabel m_LeaderInfoLabel = null;

    /// <summary>
    /// Four slots. Setup fills the slots below Index.MAX from the deck, and the slot at Index.MAX
    /// with either the buddy or the deck's own member there.
    /// </summary>
    private appHomeDeckSelectView.UIChara[] m_Charas = new appHomeDeckSelectView.UIChara[4];
    /// <summary>
    /// Indexed by the integer value of AttrType. Slot i is found under the child named "Attribute_"
    /// plus that enum value's name, and SetupTeamPowers matches totals to slots by the same cast.
    /// </summary>
    private UIAttribute[] m_TeamPowers = new UIAttribute[6];

    private ViewType m_ViewType = ViewType.ORGANIZE;
    /// <summary>
    /// Whether the last Setup placed a buddy in the card; RefreshRentalButtons uses it to restore
    /// the rental and own-unit buttons.
    /// </summary>
    private bool m_IsInBuddy = false;

    /// <summary>
    /// With a null root the constructor returns early, so only m_Root and m_ViewType are set and
    /// every widget field stays null.
    /// </summary>
    public UITeam(GameObject root, ViewType viewType) {
      m_Root = root;
      m_ViewType = viewType;

      if (root == null) {
        return;
      }

      //########## Character ##########
      for (int i = 0; i < m_Charas.Length; ++i) {
        m_Charas[i] = new appHomeDeckSelectView.UIChara(
            GameObjectUtil.FindChildAll(root, "Root" + (i + 1).ToString("00")));
      }

      //########## Labels ##########
      m_BraveBall = GameObjectUtil.FindChildComponentAll<UILabel>(root, "BraveBallDesc");
      m_LeaderAbility = GameObjectUtil.FindChildComponentAll<UILabel>(root, "LeaderAbilityDesc");
      m_LeaderAbilityPanel = GameObjectUtil.FindChildComponentAll<UIPanel>(root, "ContentPanel");

      //########## Luck ##########
      m_TeamLuck = new appUILuckIcon(GameObjectUtil.FindChildAll(root, "TeamLuck"), false);
      m_TeamLuck.SetLuckObjects("LuckLabel", "LuckMax", string.Empty, "NumberLabel", "ExtLuckMax");
      m_TeamLuckGrid = m_TeamLuck.Root != null ? GameObjectUtil.FindChildComponentAll<UIGrid>(m_TeamLuck.Root, "ValueRoot") : null;

      //########## Info ##########
      m_TeamLife = GameObjectUtil.FindChildComponentAll<UILabel>(root, "TeamLife");
      m_TeamSpeed = GameObjectUtil.FindChildComponentAll<UILabel>(root, "TeamSpeed");

      GameObject powerObjs = GameObjectUtil.FindChildAll(root, "OffensivePower");
      if (powerObjs != null) {
        string powerName;
        for (int i = 0; i < m_TeamPowers.Length; ++i) {
          // Attribute children are named after the enum, so each AttrType value from 0 to 5 needs
          // a matching "Attribute_" child for its total to appear.
          powerName = "Attribute_" + ((appCommonParam.AttrType)i).ToString();
          GameObject powerObj = GameObjectUtil.FindChildAll(powerObjs, powerName);
          if (powerObj != null) {
            m_TeamPowers[i].root = powerObj;
            m_TeamPowers[i].power = GameObjectUtil.FindChildComponentAll<UILabel>(powerObj, "AttributeAttack");
          }
        }
        m_PowersGrid = GameObjectUtil.FindChildComponentAll<UIGrid>(powerObjs, "Grid");
      }

      //########## Buttons ##########
      m_BtnRental = GameObjectUtil.FindChildAll(root, "btn_FriendRental");
      m_BtnOwn = GameObjectUtil.FindChildAll(root, "btn_OwnUnit");
      m_BtnLeaderInfo = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_LeaderDetail");
      // The caption of the leader detail button is kept so Setup can gray it out together with
      // disabling the button.
      m_LeaderInfoLabel = m_BtnLeaderInfo != null ? GameObjectUtil.FindChildComponentAll<UILabel>(m_BtnLeaderInfo.gameObject, "Label") : null;
    }

    public GameObject rootObject {
      get { return m_Root; }
    }

    public void Release() {
      for (int i = 0; i < m_Charas.Length; ++i) {
        m_Charas[i].Release();
      }
    }

    /// <summary>
    /// When deckParam is null, nothing on the card changes except the rental buttons, which then
    /// show the rental button because isBuddy stays false. Otherwise it fills the slots, then the
    /// leader ability text, the team stats, and the attribute powers in that order.
    /// </summary>
    public void Setup(appHomeDeckSelectView.Deck deck, appPlayerPrefs.BuddyInfo buddy, appHomeDeckSelectView.ViewType type) {
      bool isBuddy = false;
      appPlayerPrefs.UserDeckParam deckParam = deck.deckParam;
      if (deckParam != null) {
        // キャラ.
        for (int i = 0; i < (int)appPlayerPrefs.UserDeckParam.Index.MAX; ++i) {
          m_Charas[i].Setup(deckParam.GetParam(i));
        }
        // A rented buddy overrides whatever deck member occupies the slot at Index.MAX; the deck
        // keeps that member, and OnOwnUnit brings it back by clearing the buddy.
        if (buddy != null) {
          m_Charas[(int)appPlayerPrefs.UserDeckParam.Index.MAX].Setup(buddy);
          isBuddy = true;
        } else {
          m_Charas[(int)appPlayerPrefs.UserDeckParam.Index.MAX].Setup(deckParam.GetParam((int)appPlayerPrefs.UserDeckParam.Index.MAX));
          isBuddy = false;
        }

        // リーダーアビリティ.
        SetupLeaderAbility(deckParam.GetParam((int)appPlayerPrefs.UserDeckParam.Index.LEADER));

        // チームラック・ライフ・スピード.
        appNetworkElement.DataTeamLuck teamLuck = new appNetworkElement.DataTeamLuck();
        float life = 0f;
        float speed = 0f;
        // Team luck, life and speed are computed together from the deck and the buddy, so a buddy
        // changes these totals as well as the character slot.
        appUIUtil.GetTeamInfos(deck.deckParam, buddy, out teamLuck, out life, out speed);

        if (m_TeamLuck != null) {
          m_TeamLuck.SetLuckValue(teamLuck.luck, teamLuck.bonus_luck, teamLuck.extend_luck);
        }
        appUIUtil.SetLabelText(m_TeamLife, life.ToString("0"));
        appUIUtil.SetLabelText(m_TeamSpeed, speed.ToString("0"));
        if (m_TeamLuckGrid != null) {
          // Called after the luck values change so the grid lays out its children again.
          m_TeamLuckGrid.Reposition();
        }

        // パワー.
        SetupTeamPowers(deck, buddy);

        // The leader detail button needs at least one valid member; with none it is disabled and
        // its caption turns gray.
        int validCount = deckParam.GetValidMemberCount();
        if (m_BtnLeaderInfo != null) {
          m_BtnLeaderInfo.isEnabled = validCount > 0;
        }
        if (m_LeaderInfoLabel != null) {
          m_LeaderInfoLabel.color = (validCount > 0) ? Color.white : Color.gray;
        }
      }

      // Rental shows when no buddy is set and own-unit shows when one is; SetRentalButtonsActive
      // hides both in ORGANIZE and AUTOLAP.
      SetRentalButtonsActive(type, !isBuddy, isBuddy);
      m_IsInBuddy = isBuddy;
    }

    /// <summary>
    /// Joins the leader's ability names and brave ball names with the ideographic comma. When there
    /// is no leader or its data is not found, chara stays a new DataChara and the name helpers
    /// receive whatever param that yields. Resetting the label to the origin restarts the marquee
    /// from the panel's left edge on every Setup.
    /// </summary>
    private void SetupLeaderAbility(appPlayerPrefs.UserDeckParam.MemberParam leader) {
      appNetworkElement.DataChara chara = new appNetworkElement.DataChara();
      if (leader != null) {
        appPlayerPrefs.TryGetCharaData(leader.id, out chara);
      }
      appCharaParam.Data param = chara.param != null ? chara.param.root as appCharaParam.Data : null;
      string leaderAbility = appUIUtil.ConvertStringsToString(appUIUtil.GetLeaderAbilityNames(param, chara.totalLuck), "、");
      string ballAbility = appUIUtil.ConvertStringsToString(appUIUtil.GetBraveBallNames(param), "、");
      appUIUtil.SetLabelText(m_LeaderAbility, leaderAbility);
      appUIUtil.SetLabelText(m_BraveBall, ballAbility);

      if (m_LeaderAbility != null) {
        m_LeaderAbility.transform.localPosition = Vector3.zero;
      }
    }

    /// <summary>
    /// Shows one total per attribute present in the team and hides the other attribute widgets. For
    /// example, two fire members and one water member leave only the fire and water widgets active,
    /// and the grid then closes the gaps.
    /// </summary>
    private void SetupTeamPowers(appHomeDeckSelectView.Deck deck, appPlayerPrefs.BuddyInfo buddy) {
      List<Power> list = GetTeamPowers(deck, buddy);

      for (int i = 0; i < m_TeamPowers.Length; ++i) {
        if (m_TeamPowers[i].root == null) {
          continue;
        }
        int findIndex = list.FindIndex(o => (int)o.attribute == i);
        if (findIndex < 0) {
          m_TeamPowers[i].root.SetActive(false);
          continue;
        }
        m_TeamPowers[i].root.SetActive(true);

        UILabel label = m_TeamPowers[i].power;
        appUIUtil.SetLabelText(label, list[findIndex].value.ToString());
      }

      if (m_PowersGrid != null) {
        m_PowersGrid.Reposition();
      }
    }

    /// <summary>
    /// Walks slots 0..MEMBER_MAX-1. The slot at Index.MAX uses the buddy's leader character when a
    /// buddy is set; every other slot must hold a valid member whose data is found. Invalid or
    /// unknown members add nothing, so an attribute with no members never enters the list.
    /// </summary>
    private List<Power> GetTeamPowers(appHomeDeckSelectView.Deck deck, appPlayerPrefs.BuddyInfo buddy) {
      List<Power> list = new List<Power>();

      for (int i = 0; i < MEMBER_MAX; ++i) {
        if (i == (int)appPlayerPrefs.UserDeckParam.Index.MAX && buddy != null) {
          // サポートキャラ.
          AddPowerList(ref list, buddy.data.friend_user.leader_user_char);
          continue;
        }

        appPlayerPrefs.UserDeckParam deckParam = deck.deckParam;
        if (deckParam == null) {
          continue;
        }
        appPlayerPrefs.UserDeckParam.MemberParam member = deckParam.GetParam(i);
        if (member == null || !member.isValid) {
          continue;
        }
        appNetworkElement.DataChara chara = new appNetworkElement.DataChara();
        if (!appPlayerPrefs.TryGetCharaData(member.id, out chara)) {
          continue;
        }
        AddPowerList(ref list, chara);
      }

      return list;
    }

    /// <summary>
    /// Adds base attack plus realExtAtk to the entry for the character's attribute, creating the
    /// entry the first time that attribute appears. For example, fire members with 100+20 and 80+0
    /// give one fire entry of 200. Characters without chara data are skipped.
    /// </summary>
    private void AddPowerList(ref List<Power> list, appNetworkElement.DataChara chara) {
      if (chara.param == null) {
        return;
      }
      appCharaParam.Data param = chara.param.root as appCharaParam.Data;
      if (param == null) {
        return;
      }

      // アビリティでの増減は含めない.
      appCommonParam.AttrType attribute = param.GetAttrType();
      int findIndex = list.FindIndex(o => o.attribute == attribute);
      if (findIndex < 0) {
        Power power = new Power();
        power.attribute = attribute;
        power.value = chara.param.GetAtk() + chara.realExtAtk;
        list.Add(power);
      } else {
        Power power = list[findIndex];
        power.value += chara.param.GetAtk() + chara.realExtAtk;
        list[findIndex] = power;     // structは破棄できるので、構造体に設定してあげる.
      }
    }

    public void Update(float deltaTime) {
      for (int i = 0; i < m_Charas.Length; ++i) {
        m_Charas[i].Update();
      }
      UpdateLeaderAbility(deltaTime);
    }

    /// <summary>
    /// Scrolls the leader ability label leftwards like a ticker, but only when it is at least 90%
    /// of the panel's view width. For example, with a 400-wide view, a 380-wide label scrolls (380
    /// ≥ 360) and a 300-wide label stays still.
    /// </summary>
    private void UpdateLeaderAbility(float deltaTime) {
      if (m_LeaderAbility == null || m_LeaderAbilityPanel == null) {
        return;
      }
      Vector3 pos = m_LeaderAbility.transform.localPosition;
      Vector2 viewSize = m_LeaderAbilityPanel.GetViewSize();
      int width = m_LeaderAbility.width;
      if (width < viewSize.x * 0.9f) {
        return;
      }
      // Once the right end has passed the left edge (x below -width), the label jumps to x = view
      // width and re-enters from the right; otherwise it moves 60 units per second.
      if (pos.x < -width) {
        pos.x = viewSize.x;
      } else {
        pos.x -= LEADER_ABILITY_SCROLL_SPEED * deltaTime;
      }
      m_LeaderAbility.transform.localPosition = pos;
    }

    /// <summary>
    /// index must lie in 0..3, the bounds of m_Charas.
    /// </summary>
    public appHomeDeckSelectView.UIChara GetChara(int index) {
      return m_Charas[index];
    }

    /// <summary>
    /// Checks only the first MEMBER_MAX slots, which is all four.
    /// </summary>
    public bool IsIconSetuped() {
      for (int i = 0; i < MEMBER_MAX; ++i) {
        if (!m_Charas[i].isIconSetuped) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// In ORGANIZE and AUTOLAP both buttons are always hidden. In the other types isRental and
    /// isOwn are applied as given.
    /// </summary>
    public void SetRentalButtonsActive(ViewType type, bool isRental, bool isOwn) {
      switch (type) {
        case ViewType.ORGANIZE:
        case ViewType.QUEST_AUTOLAP: {
            if (m_BtnRental != null) {
              m_BtnRental.SetActive(false);
            }
            if (m_BtnOwn != null) {
              m_BtnOwn.SetActive(false);
            }
            break;
          }
        default: {
            if (m_BtnRental != null) {
              m_BtnRental.SetActive(isRental);
            }
            if (m_BtnOwn != null) {
              m_BtnOwn.SetActive(isOwn);
            }
            break;
          }
      }
    }

    /// <summary>
    /// Hides both buttons while a leader swap animation runs; RefreshRentalButtons undoes this from
    /// the stored view type and buddy flag.
    /// </summary>
    public void DisableRentalButtons() {
      SetRentalButtonsActive(m_ViewType, false, false);
    }

    public void RefreshRentalButtons() {
      SetRentalButtonsActive(m_ViewType, !m_IsInBuddy, m_IsInBuddy);
    }
  }

  /// <summary>
  /// One character slot on a card: icon with level display, luck, up to two ability names, a friend
  /// badge for buddies, and a pair of objects toggled to show either a filled or an empty slot.
  /// </summary>
  private class UIChara {
    private struct PowerList {
      public GameObject root;
      public UILabel efficacyLabel;
      public UILabel numberLabel;
    }

    /// <summary>
    /// Number of ability labels per slot. SetupAbilities fills them in order and hides the ones it
    /// has no ability for.
    /// </summary>
    private const int ABILITY_MAX = 2;
    private UILabel[] m_Abilities = new UILabel[ABILITY_MAX];

    private GameObject m_Root = null;
    private appUICharaDataIcon m_CharaIcon = null;
    private appUILuckIcon m_LuckIcon = null;
    private GameObject m_ActiveObj = null;
    private GameObject m_InactiveObj = null;
    private GameObject m_FriendBadge = null;
    private UILabel m_FriendLabel = null;

    /// <summary>
    /// With a null root every widget stays null. The slot then counts as icon-ready and ignores
    /// Setup calls apart from its checks.
    /// </summary>
    public UIChara(GameObject root) {
      m_Root = root;
      if (root == null) {
        return;
      }

      //########## CharaIcon ##########
      m_CharaIcon = new appUICharaDataIcon(GameObjectUtil.FindChildAll(root, "CharaButton"), appUICharaDataIcon.IconType.LIST);
      if (m_CharaIcon != null) {
        appUICharaIcon chrIcon = m_CharaIcon.charaIcon;
        if (chrIcon != null) {
          chrIcon.SetIconObjects("Chara", "BG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG");
        }
        m_CharaIcon.SetLevelLabel("LvLabel");
        m_CharaIcon.SetLvMaxObject("Max");
        m_CharaIcon.SetLvMaxWithTas("MaxRainbow");
        m_CharaIcon.ChangeDispType(appUICharaDataIcon.DispType.LEVEL);
      }

      //########## LuckIcon ##########
      m_LuckIcon = new appUILuckIcon(GameObjectUtil.FindChildAll(root, "Luck"), false);
      m_LuckIcon.SetLuckObjects("LuckLabel", "LuckMax", "BonusLuck", "ExtLuck", "ExtLuckMax");

      //########## Abilities ##########
      for (int i = 0; i < ABILITY_MAX; ++i) {
        m_Abilities[i] = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Ability" + (i + 1).ToString("00"));
      }

      m_ActiveObj = GameObjectUtil.FindChildAll(root, "DeckElement");
      m_InactiveObj = GameObjectUtil.FindChildAll(root, "btn_teamingSprOff");
      m_FriendBadge = GameObjectUtil.FindChildAll(root, "Friend");
      m_FriendLabel = GameObjectUtil.FindChildComponentAll<UILabel>(root, "FriendLabel");
    }

    public GameObject rootObject {
      get { return m_Root; }
    }

    /// <summary>
    /// A slot without an icon reports ready, so an empty or missing slot never blocks the load and
    /// open phases.
    /// </summary>
    public bool isIconSetuped {
      get { return m_CharaIcon != null ? m_CharaIcon.isIconSetuped : true; }
    }

    public void Release() {
      if (m_CharaIcon != null) {
        m_CharaIcon.Release();
      }
    }

    /// <summary>
    /// Shows the empty-slot object when the member is null or its character data is not found. For
    /// own members the friend badge is hidden before the shared Setup fills luck and abilities.
    /// </summary>
    public void Setup(appPlayerPrefs.UserDeckParam.MemberParam member) {
      if (member == null) {
        SetActive(false);
        return;
      }

      appNetworkElement.DataChara dataChar = new appNetworkElement.DataChara();
      if (!appPlayerPrefs.TryGetCharaData(member.id, out dataChar)) {
        SetActive(false);
        return;
      }

      if (m_FriendBadge != null) {
        m_FriendBadge.SetActive(false);
      }

      if (m_CharaIcon != null) {
        m_CharaIcon.SetCharaDataId(dataChar.id);
      }

      Setup(dataChar);
    }

    /// <summary>
    /// A buddy needs a valid server id on its leader character; otherwise the slot shows as empty.
    /// </summary>
    public void Setup(appPlayerPrefs.BuddyInfo buddy) {
      if (buddy == null) {
        SetActive(false);
        return;
      }
      appNetworkElement.DataChara leader = buddy.data.friend_user.leader_user_char;
      if (!appNetworkUtil.IsValidServerId(leader.id)) {
        SetActive(false);
        return;
      }

      if (m_FriendBadge != null) {
        m_FriendBadge.SetActive(true);
      }
      if (m_FriendLabel != null) {
        // The label reads "friend" only when the buddy's user id appears in the player's
        // buddyFriend list; a null or empty list gives "notFriend".
        bool friendFlag = false;
        appPlayerPrefs.BuddyInfo[] friends = appPlayerPrefs.buddyFriend;
        if (friends != null && friends.Length > 0) {
          int idx = Array.FindIndex(friends, o => o.data.friend_user.id == buddy.data.friend_user.id);
          friendFlag = (idx >= 0);
        }
        string tableKey = friendFlag ? "friend" : "notFriend";
        string text = appMessageParam.GetString(appMessageParam.Category.UI, "Quest", "Helper", tableKey);
        m_FriendLabel.text = text;
      }

      if (m_CharaIcon != null) {
        m_CharaIcon.SetBuddyParam(buddy);
      }

      Setup(buddy.data.friend_user.leader_user_char);
    }

    /// <summary>
    /// Shared tail of both public Setup overloads: luck values, abilities when parameters exist,
    /// and then the filled-slot look.
    /// </summary>
    private void Setup(appNetworkElement.DataChara chara) {
      if (m_LuckIcon != null) {
        m_LuckIcon.SetLuckValue(chara.luck, chara.bonus_luck, chara.extend_luck);
      }
      if (chara.param != null) {
        SetupAbilities(chara.param.root as appCharaParam.Data);
      }
      SetActive(true);
    }

    /// <summary>
    /// Keeps only abilities that IsOpenAbility accepts. When none remain, a one-element array
    /// holding the enum's default value is shown in the first label instead. Labels beyond the
    /// array length are hidden; for example, one open ability shows Ability01 and hides Ability02.
    /// </summary>
    private void SetupAbilities(appCharaParam.Data data) {
      if (data == null) {
        return;
      }
      if (m_Abilities == null) {
        return;
      }
      appAbility.Type[] abilities = data.GetAbilities();
      if (abilities != null && abilities.Length > 0) {
        abilities = Array.FindAll(abilities, o => appAbility.IsOpenAbility(o));
      }
      if (abilities == null || abilities.Length <= 0) {
        abilities = new appAbility.Type[1];
      }
      for (int i = 0; i < m_Abilities.Length; ++i) {
        if (m_Abilities[i] == null) {
          continue;
        }
        if (i < abilities.Length) {
          appAbilityParam.Data abilityData = appAbilityParam.GetData(abilities[i]);
          // When an ability has no parameter entry, its name comes from the message table keyed by
          // the enum name.
          string text = (abilityData != null) ? abilityData.GetName() : appMessageParam.GetString(appMessageParam.Category.ABILITY, abilities[i].ToString(), "base", "name");
          appUIUtil.SetLabelText(m_Abilities[i], text);
          m_Abilities[i].gameObject.SetActive(true);
        } else {
          m_Abilities[i].gameObject.SetActive(false);
        }
      }
    }

    /// <summary>
    /// Toggles between the filled object (DeckElement) and the empty-slot object.
    /// </summary>
    private void SetActive(bool isActive){
      const bool activeFlg = true;
      if (m_ActiveObj != null) {
        m_ActiveObj.SetActive(isActive == activeFlg);
      }
      if (m_InactiveObj != null) {
        m_InactiveObj.SetActive(!isActive);
      }
    }

    public void Update() {
      if (m_CharaIcon != null) {
        m_CharaIcon.Update();
      }
    }
  }

  /// <summary>
  /// Popup showing one character's icon, brave ball effects and leader abilities. It has an outer
  /// open/close tween for the window and an inner one that the outer view uses to swap the shown
  /// character while the frame stays open.
  /// </summary>
  private class UILeaderInfo {
    private const int TWEEN_OPEN = 20;
    private const int TWEEN_CLOSE = 21;
    private const int TWEEN_INNER_OPEN = 25;
    private const int TWEEN_INNER_CLOSE = 26;
    /// <summary>
    /// Brave ball rows: SetupBraveBall writes at most one buff row and one condition row.
    /// </summary>
    private const int BRAVE_BALL_MAX = 2;
    /// <summary>
    /// Leader ability rows, filled first from leader abilities and then from luck abilities.
    /// </summary>
    private const int LEADER_ABILITY_MAX = 4;

    private struct NameDesc {
      public GameObject root;
      public UILabel name;
      public UILabel desc;
    }

    private GameObject m_Root = null;
    private appUiOpenCloseController m_OpenClose = null;
    private appUiOpenCloseController m_InnerOpenClose = null;
    private appUICharaDataIcon m_CharaIcon = null;
    private UIButton m_BtnChange = null;
    private UIButton m_BtnLeader = null;
    private NameDesc[] m_BraveBall = new NameDesc[BRAVE_BALL_MAX];
    private NameDesc[] m_LeaderAbility = new NameDesc[LEADER_ABILITY_MAX];

    /// <summary>
    /// A null root keeps every field null. The isOpened and isClosed getters and Open and Close use
    /// the controllers without a null check, so the prefab must contain LeaderDetailWindow.
    /// </summary>
    public UILeaderInfo(GameObject root) {
      m_Root = root;
      if (root == null) {
        return;
      }

      m_CharaIcon = new appUICharaDataIcon(GameObjectUtil.FindChildAll(root, "CharaIcon"), appUICharaDataIcon.IconType.LIST);
      if (m_CharaIcon != null) {
        appUICharaIcon chrIcon = m_CharaIcon.charaIcon;
        if (chrIcon != null) {
          chrIcon.SetIconObjects("Chara", "BG", "Attribute", "Weapon", "Light", "Frame", "RainbowBG");
        }
        m_CharaIcon.SetUsing("Using");
        m_CharaIcon.SetFriend("Friend");
      }

      GameObject braveBall = GameObjectUtil.FindChildAll(root, "BraveBall");
      if (braveBall != null) {
        for (int i = 0; i < BRAVE_BALL_MAX; ++i) {
          GameObject obj = GameObjectUtil.FindChildAll(braveBall, "str" + (i + 1).ToString("00"));
          if (obj != null) {
            m_BraveBall[i].root = obj;
            m_BraveBall[i].name = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "BraveBallName");
            m_BraveBall[i].desc = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "BraveBallDesc");
          }
        }
      }
      GameObject leaderAbility = GameObjectUtil.FindChildAll(root, "LeaderAction");
      if (leaderAbility != null) {
        for (int i = 0; i < LEADER_ABILITY_MAX; ++i) {
          GameObject obj = GameObjectUtil.FindChildAll(leaderAbility, "str" + (i + 1).ToString("00"));
          if (obj != null) {
            m_LeaderAbility[i].root = obj;
            m_LeaderAbility[i].name = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "LeaderActionName");
            m_LeaderAbility[i].desc = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "LeaderActionDesc");
          }
        }
      }

      m_BtnChange = GameObjectUtil.FindChildComponentAll<UIButton>(root, "btn_UnitChange");
      m_BtnLeader = GameObjectUtil.FindChildComponentAll<UIButton>(root, "btn_ToLeader");

      m_OpenClose = new appUiOpenCloseController();
      m_OpenClose.Initialize(root, true);
      // Rewinds the open tween group to its start so the window begins in its pre-open pose, and
      // rewinds the inner close group in the same way below.
      NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_OPEN);
      if (group != null) {
        group.Reset();
      }

      m_InnerOpenClose = new appUiOpenCloseController();
      m_InnerOpenClose.Initialize(GameObjectUtil.FindChildAll(root, "InnerObjs", true), true);
      group = m_InnerOpenClose.TweenList.GetGroup(TWEEN_INNER_CLOSE);
      if (group != null) {
        group.Reset();
      }
    }

    public bool isOpened {
      get { return m_OpenClose.IsOpened; }
    }

    public bool isClosed {
      get { return m_OpenClose.IsClosed; }
    }

    public bool isInnerOpend {
      get { return m_InnerOpenClose.IsOpened; }
    }

    public bool isInnerClosed {
      get { return m_InnerOpenClose.IsClosed; }
    }

    public void Release() {
      if (m_CharaIcon != null) {
        m_CharaIcon.Release();
      }
    }

    public void Update() {
      if (m_CharaIcon != null) {
        m_CharaIcon.Update();
      }
    }

    /// <summary>
    /// Used for the deck's own members. index 0 is the deck's first member, so it gets the "Using"
    /// marker and cannot be made leader again. Invalid members and unknown ids leave the window
    /// unchanged.
    /// </summary>
    public void Setup(appPlayerPrefs.UserDeckParam.MemberParam member, int index, int memberNum) {
      if (member == null || !member.isValid) {
        return;
      }
      appNetworkElement.DataChara chara = new appNetworkElement.DataChara();
      if (!appPlayerPrefs.TryGetCharaData(member.id, out chara)) {
        return;
      }

      Setup(chara, index == 0, false, memberNum);
      if (m_BtnLeader != null) {
        m_BtnLeader.isEnabled = (index != 0);
      }
    }

    /// <summary>
    /// A buddy shows the friend marker and can never be made leader.
    /// </summary>
    public void Setup(appPlayerPrefs.BuddyInfo buddy, int memberNum) {
      if (buddy == null) {
        return;
      }
      Setup(buddy.data.friend_user.leader_user_char, false, true, memberNum);

      if (m_BtnLeader != null) {
        m_BtnLeader.isEnabled = false;
      }
    }

    /// <summary>
    /// memberNum counts valid members plus the buddy, and the change button needs at least two. For
    /// example, a deck with one member and no buddy disables it.
    /// </summary>
    private void Setup(appNetworkElement.DataChara chara, bool isUsing, bool isFriend, int memberNum) {
      if (m_CharaIcon != null) {
        m_CharaIcon.SetCharaParamId(chara.char_id, true);
        m_CharaIcon.SetUsingDisp(isUsing);
        m_CharaIcon.SetFriendDisp(isFriend);
      }

      appCharaParam.Data charaData = chara.param != null ? chara.param.root as appCharaParam.Data : null;
      SetupBraveBall(charaData);
      SetupLeaderAbility(charaData, chara.totalLuck);
      if (m_BtnChange != null) {
        m_BtnChange.isEnabled = memberNum > 1;
      }
    }

    /// <summary>
    /// Row 0 takes the bomb buff's title and message when a message set exists for its buff id. The
    /// attribute's condition then goes into the next free row, so it lands in row 0 when the buff
    /// text is missing.
    /// </summary>
    private void SetupBraveBall(appCharaParam.Data charaData) {
      if (charaData == null) {
        return;
      }
      appCharaParam.Data.BombParam bombParam = charaData.GetBombParam();
      if (bombParam == null) {
        return;
      }

      int index = 0;
      int bufId = bombParam.GetBufId();
      appMessageParam.MessageSet ms = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Braveball", bufId.ToString());
      if (ms != null) {
        appUIUtil.SetLabelText(m_BraveBall[index].name, ms.GetString("title"));
        appUIUtil.SetLabelText(m_BraveBall[index].desc, ms.GetString("message"));
        ++index;
      }
      appCondition.Type condition = appUIUtil.GetBraveBallCondition(charaData.GetAttrType());
      ms = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Condition", condition.ToString());
      if (ms != null) {
        string text = appMessageParam.GetString (appMessageParam.Category.UI, "Braveball", "DeckSelect", "adding_effect");
        appUIUtil.SetLabelText(m_BraveBall[index].name, ms.GetString("name") + " " + text);
        appUIUtil.SetLabelText(m_BraveBall[index].desc, ms.GetString("desc"));
        ++index;
      }
    }

    /// <summary>
    /// Writes rows from the filtered leader abilities, skipping ones without parameter data, then
    /// from the luck abilities unlocked at this luck value. index counts the rows written.
    /// </summary>
    private void SetupLeaderAbility(appCharaParam.Data charaData, int luck) {
      if (charaData == null) {
        return;
      }

      appAbility.Type[] leaderAbilities = charaData.GetAbilities();
      appAbility.LuckAbility[] luckAbilities = charaData.GetAcquisitionLuckAbilities(luck);

      if (leaderAbilities != null && leaderAbilities.Length > 0) {
        leaderAbilities = Array.FindAll(leaderAbilities, o => appAbility.IsLeaderAbility(o));
      }

      int index = 0;
      for (int i = 0; leaderAbilities != null && i < leaderAbilities.Length; ++i) {
        appAbilityParam.Data data = appAbilityParam.GetData(leaderAbilities[i]);
        if (data == null) {
          continue;
        }
        appUIUtil.SetLabelText(m_LeaderAbility[index].name, data.GetName());
        appUIUtil.SetLabelText(m_LeaderAbility[index].desc, data.GetDesc());
        ++index;
      }
      for (int i = 0; luckAbilities != null && i < luckAbilities.Length; ++i) {
        appUIUtil.SetLabelText(m_LeaderAbility[index].name, luckAbilities[i].GetName(luck));
        appUIUtil.SetLabelText(m_LeaderAbility[index].desc, luckAbilities[i].GetDesc(luck));
        ++index;
      }

      // With no rows written, row 0 shows the name of appAbility.Type.NONE with an empty
      // description and its active state is left as it was. Otherwise rows below index are shown
      // and the rest hidden; for example, 1 leader ability plus 1 luck ability shows rows 0–1 and
      // hides rows 2–3.
      for (int i = 0; i < LEADER_ABILITY_MAX; ++i) {
        if (i == 0 && index == 0) {
          string name = appMessageParam.GetString(appMessageParam.Category.ABILITY, appAbility.Type.NONE.ToString(), "base", "name");
          appUIUtil.SetLabelText(m_LeaderAbility[i].name, name);
          appUIUtil.SetLabelText(m_LeaderAbility[i].desc, string.Empty);
        }
        else if (m_LeaderAbility[i].root != null) {
          m_LeaderAbility[i].root.SetActive(i < index);
        }
      }
    }

    public void SetActive(bool isActive) {
      if (m_Root != null) {
        m_Root.SetActive(isActive);
      }
    }

    public void Open() {
      m_OpenClose.Open(TWEEN_OPEN);
    }
    public void Close() {
      m_OpenClose.Close(TWEEN_CLOSE);
    }
    public void InnerOpen() {
      m_InnerOpenClose.Open(TWEEN_INNER_OPEN);
    }
    public void InnerClose() {
      m_InnerOpenClose.Close(TWEEN_INNER_CLOSE);
    }

    public bool IsIconSetuped() {
      return m_CharaIcon != null ? m_CharaIcon.isIconSetuped : true;
    }
  }

  /// <summary>
  /// Moves one transform toward a target by repeated lerping, then snaps it back to where it
  /// started when the move state ends. The outer view uses two of these to swap two character slots
  /// visually before rebuilding the card from the changed deck.
  /// </summary>
  private class UIAnimation {
    private const float LERP_RATE = 0.25f;
    private const float ARRIVE_THRESHOLD = 1E-03f;
    private Transform m_RootTrans = null;
    private sysStateMachine m_State = new sysStateMachine();
    private Vector3 m_BasePos = Vector3.zero;
    private Vector3 m_TargetPos = Vector3.zero;

    public UIAnimation() {}

    public UIAnimation(Transform root, Vector3 targetPos) {
      Initialize(root, targetPos);
    }

    public bool IsIdle {
      get { return m_State.GetCurrentStateName() == "idle"; }
    }

    public bool IsMove {
      get {	return m_State.GetCurrentStateName() == "move"; }
    }

    /// <summary>
    /// Builds a three-state graph. "init" immediately requests "move", "move" lerps toward the
    /// target until it arrives and then requests "idle", and "idle" does nothing. The base position
    /// is captured here, before any movement.
    /// </summary>
    public void Initialize(Transform root, Vector3 targetPos) {
      m_RootTrans = root;
      m_BasePos = (root != null) ? root.transform.position : Vector3.zero;
      m_TargetPos = targetPos;

      m_State.AddState("init", StateInit_Begin);
      m_State.AddState("idle");
      m_State.AddState("move", StateMove_Begin, StateMove_Main, StateMove_End);
      m_State.Reset("init");
    }

    public void PositionReset() {
      m_RootTrans.position = m_BasePos;
    }

    public void Update() {
      if (m_State != null) {
        m_State.Update();
      }
    }

    private void StateInit_Begin(sysStateMachine state) {
      state.RequestState("move");
    }

    private void StateMove_Begin(sysStateMachine state) {}

    /// <summary>
    /// Each call covers 25% of the remaining distance, so after n calls 0.75^n of it is left.
    /// Starting one unit away, 12 calls leave about 0.0317 (squared 0.001003) and 13 calls leave
    /// about 0.0238, which passes the 0.001 squared threshold.
    /// </summary>
    private void StateMove_Main(sysStateMachine state)  {
      Vector3 pos = m_RootTrans.position;
      pos = Vector3.Lerp(pos, m_TargetPos, LERP_RATE);
      m_RootTrans.position = pos;
      if ((m_TargetPos - pos).sqrMagnitude <= ARRIVE_THRESHOLD) {
        state.RequestState("idle");
      }
    }

    /// <summary>
    /// Leaving "move" restores the base position. The swapped look comes from the outer view
    /// calling Setup on the changed deck, which refills each slot's contents.
    /// </summary>
    private void StateMove_End(sysStateMachine state) {
      m_RootTrans.position = m_BasePos;
    }
  }

  /// <summary>
  /// Steps of the load state: wait for the prefab, then wait for the icons.
  /// </summary>
  private enum LoadPhase {
    LOAD_PREFAB,
    ICON_SETUP,
    END
  }

  /// <summary>
  /// Steps of the open state, run in declaration order by StateOpen_Main.
  /// </summary>
  private enum OpenPhase {
    OPEN_HOME_BACK,
    OPEN_HOME_BAKC_WAIT,
    CLOSE_QUEST_BACK,
    CLOSE_QUEST_BACK_WAIT,
    ICON_SETUP,
    CRUMPLE_PROVISION,
    OPEN,
    END,
  }

  /// <summary>
  /// Event ids registered in Initialize and bound to buttons in BindEvents; MAX sizes the touch
  /// event table.
  /// </summary>
  private enum TouchEvent {
    RETURN = 0,
    ORGANIZE,
    RENTAL,
    OWN_UNIT,
    SHOW_STATUS,
    START,
    LAP_SETTING,
    ARROW,
    LEADER_INFO_OPEN,
    LEADER_INFO_CLOSE,
    LEADER_INFO_UNIT_CHANGE,
    LEADER_INFO_LEADER_CHANGE,
    PASSWORD,
    LOCK,
    DECK_TUTORIAL_CLOSE,
    AUTO_LAP_TUTORIAL,
    MAX
  }

  /// <summary>
  /// One entry of m_DeckList. For the record entry isRecord is true and index is -1; for own decks
  /// index is the position in appPlayerPrefs.ownDecks.
  /// </summary>
  private struct Deck {
    public bool isRecord;
    public int index;
    public appPlayerPrefs.UserDeckParam deckParam;
  }

  /// <summary>
  /// Tween group ids used with GetGroup, Open and Close on the various tween lists below.
  /// </summary>
  private const int TWEEN_DECK_TUTORIAL_OPEN = 30;
  private const int TWEEN_DECK_TUTORIAL_CLOSE = 31;
  private const int TWEEN_ARROW_LOOP = 40;
  private const int TWEEN_ARROW_IN = 41;
  private const int TWEEN_ARROW_OUT = 42;
  private const int TWEEN_RENTAL_BUTTON = 50;

  private appUIButtonContainer m_BtnContainer = null;
  private appUiOpenCloseController m_OpenClose = null;
  private UIDeckSelectView m_UI = null;
  private UICenterOnChild m_CenterOnChild = null;
  /// <summary>
  /// Position 0 holds the record deck for QUEST_SOLO, QUEST_MULTI_HOST and QUEST_AUTOLAP; the own
  /// decks follow. Cards, page dots and button deckIndex fields all use this list's positions.
  /// </summary>
  private List<Deck> m_DeckList = new List<Deck>();
  private GameObject m_DeckTutorialObject = null;
  private appUiOpenCloseController m_TutorialOpenClose = null;
  private readonly string PREFAB_NAME = "Prefabs/UI/Unit/Panel_UnitDeckSelect.prefab";
  private readonly string TUTORIAL_KEY = "deckTutorial";
  private string m_QuestId = string.Empty;
  private ViewType m_Type = ViewType.ORGANIZE;
  private appPlayerPrefs.BuddyInfo m_Buddy = null;
  /// <summary>
  /// A position in m_DeckList, not a saved deck index; SaveDeckIndex converts it back through
  /// Deck.index.
  /// </summary>
  private int m_CurrentDeckIndex = -1;
  /// <summary>
  /// Deck slot shown in the leader window. The inner-close end raises it to at least Index.MAX when
  /// the buddy is shown, which makes the next step wrap to 0.
  /// </summary>
  private int m_CurrentLeaderInfoIndex = -1;
  private bool m_IsFirstOpen = true;
  /// <summary>
  /// State to enter after the leader window finishes closing; it is empty except during a leader
  /// swap, when it is "unitMove".
  /// </summary>
  private string m_NextState = string.Empty;
  private NGUITweenList m_TweenList = null;
  /// <summary>
  /// Set while the solo quest confirm view is pushed on top, so UpdateBackground keeps ticking this
  /// state machine and "confirm" can notice when that view closes.
  /// </summary>
  private bool m_IsUpdateBackground = false;
  /// <summary>
  /// Slot animations queued by a leader swap and run in the "unitMove" state.
  /// </summary>
  private List<UIAnimation> m_AnimList = new List<UIAnimation>();
  private UIDragScrollView[] m_DragScrollViews = new UIDragScrollView[0];

  /// <summary>
  /// Starts from the saved deck index. For quest types with a record deck, it selects list position
  /// 0 when the record deck is open and has at least one valid member.
  /// </summary>
  public appHomeDeckSelectView(string id, ViewType type) : base(id) {
    m_Type = type;
    m_QuestId = appHomeParams.Instance.QuestId;
    m_CurrentDeckIndex = appPlayerPrefs.selectedDeckIndex;

    // 選択状態で開く.
    switch (type) {
      case ViewType.QUEST_SOLO:
      case ViewType.QUEST_MULTI_HOST:
      case ViewType.QUEST_AUTOLAP: {
          bool selected = false;
          if (appPlayerPrefs.isOpenDeckRecord) {
            appPlayerPrefs.UserDeckParam deck = appPlayerPrefs.deckData.GetDeck(m_QuestId);
            if (deck != null && deck.GetValidMemberCount() > 0) {
              m_CurrentDeckIndex = 0;
              selected = true;
            }
          }
          if (!selected) {
            // Otherwise the saved index is shifted by one because the record deck occupies list
            // position 0; for example, saved deck 2 becomes list position 3.
            ++m_CurrentDeckIndex;
          }
          break;
        }
    }
  }

  /// <summary>
  /// Registers one handler per TouchEvent on the base touch table and adds this screen's extra
  /// states next to the base load, open, main and close states.
  /// </summary>
  public override void Initialize(sysViewController controller) {
    base.Initialize(controller);
    touchEvent.Initialize((int)TouchEvent.MAX);
    touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
    touchEvent.SetProcess(0, TouchEvent.ORGANIZE, OnOrganize);
    touchEvent.SetProcess(0, TouchEvent.RENTAL, OnRental);
    touchEvent.SetProcess(0, TouchEvent.OWN_UNIT, OnOwnUnit);
    touchEvent.SetProcess(0, TouchEvent.SHOW_STATUS, OnShowStatus);
    touchEvent.SetProcess(0, TouchEvent.START, OnStart);
    touchEvent.SetProcess(0, TouchEvent.LAP_SETTING, OnLapSetting);
    touchEvent.SetProcess(0, TouchEvent.ARROW, OnArrow);
    touchEvent.SetProcess(0, TouchEvent.LEADER_INFO_OPEN, OnLeaderInfoOpen);
    touchEvent.SetProcess(0, TouchEvent.LEADER_INFO_CLOSE, OnLeaderInfoClose);
    touchEvent.SetProcess(0, TouchEvent.LEADER_INFO_UNIT_CHANGE, OnLeaderInfoUnitChange);
    touchEvent.SetProcess(0, TouchEvent.LEADER_INFO_LEADER_CHANGE, OnLeaderInfoLeaderChange);
    touchEvent.SetProcess(0, TouchEvent.PASSWORD, OnPassward);
    touchEvent.SetProcess(0, TouchEvent.LOCK, OnLock);
    touchEvent.SetProcess(0, TouchEvent.DECK_TUTORIAL_CLOSE, OnDeckTutorialClose);
    touchEvent.SetProcess(0, TouchEvent.AUTO_LAP_TUTORIAL, OnAutoLapTutorial);

    m_State.AddState("leaderInfoOpen", StateLeaderInfoOpen_Begin, StateLeaderInfoOpen_Main, null);
    m_State.AddState("leaderInfoMain", StateLeaderInfoMain_Begin, StateLeaderInfoMain_Main, StateLeaderInfoMain_End);
    m_State.AddState("leaderInfoClose", StateLeaderInfoClose_Begin, StateLeaderInfoClose_Main, StateLeaderInfoClose_End);
    m_State.AddState("leaderInfoInnerOpen", StateLeaderInfoInnerOpen_Begin, StateLeaderInfoInnerOpen_Main, null);
    m_State.AddState("leaderInfoInnerClose", StateLeaderInfoInnerClose_Begin, StateLeaderInfoInnerClose_Main, StateLeaderInfoInnerClose_End);
    m_State.AddState("password", StatePassword_Begin, StatePassword_Main, StatePassword_End);
    m_State.AddState("deckTutorialOpen", StateDeckTutorialOpen_Begin, StateDeckTutorialOpen_Main, null);
    m_State.AddState("deckTutorialMain", StateDeckTutorialMain_Begin, StateDeckTutorialMain_Main, StateDeckTutorialMain_End);
    m_State.AddState("deckTutorialClose", StateDeckTutorialClose_Begin, StateDeckTutorialClose_Main, StateDeckTutorialClose_End);
    m_State.AddState("autoLapTutorial", StateAutoLapTutorial_Begin, StateAutoLapTutorial_Main, null);
    m_State.AddState("unitMove", StateUnitMove_Begin, StateUnitMove_Main, StateUnitMove_End);
    m_State.AddState("confirm", StateConfirm_Begin, StateConfirm_Main, StateConfirm_End);
    m_State.AddState("confirmClose", StateConfirmClose_Begin, StateConfirmClose_Main, null);

    appPlayerPrefs.CheckRepairDeckData();
  }

  /// <summary>
  /// Clearing BuddyData means the next time this screen is created it starts without a rented
  /// buddy.
  /// </summary>
  public override void Release() {
    if (m_BtnContainer != null) {
      m_BtnContainer.Release();
      m_BtnContainer = null;
    }
    if (m_UI != null) {
      m_UI.Release();
    }

    // BuddyInfoをクリア.
    appHomeParams.Instance.BuddyData = null;

    base.Release();
  }

  /// <summary>
  /// Normally the state machine only runs while this view is in front. The flag lets it keep
  /// running while the confirm view covers it.
  /// </summary>
  public override void UpdateBackground() {
    base.UpdateBackground();
    if (m_State != null && m_IsUpdateBackground) {
      m_State.Update();
    }
  }

  /// <summary>
  /// Builds the deck list, clones the cards, and then creates the UI wrapper. UIDeckSelectView
  /// finds cards by their cloned names, so CloneObjects must come first. The tween resets below put
  /// the screen's open animation and the tutorial window at their start poses and play the "opened"
  /// group.
  /// </summary>
  private void SetupObjects(GameObject root) {
    m_DeckList.Clear();
    switch (m_Type) {
      case ViewType.ORGANIZE: {
          break;
        }
      case ViewType.QUEST_SOLO:
      case ViewType.QUEST_MULTI_HOST:
      case ViewType.QUEST_AUTOLAP: {
          // コンテニューで失敗してたときの記録データを追加.
          Deck deck = new Deck();
          appPlayerPrefs.UserDeckParam data = appPlayerPrefs.deckData.GetDeck(m_QuestId);
          // The record entry is kept even when no deck is saved for this quest; deckParam is null
          // then, and the start buttons stay disabled while it is centered.
          deck.deckParam = (data != null) ? data.Copy() : null;
          deck.isRecord = true;
          deck.index = -1;
          m_DeckList.Add(deck);
          break;
        }
    }

    appPlayerPrefs.UserDeckParam[] decks = appPlayerPrefs.ownDecks;
    for (int i = 0; (decks != null && i < decks.Length); ++i) {
      Deck deck = new Deck();
      deck.deckParam = decks[i];
      deck.isRecord = false;
      deck.index = i;
      m_DeckList.Add(deck);
    }

    CloneObjects(root, m_DeckList);

    m_OpenClose = new appUiOpenCloseController();
    m_OpenClose.Initialize(m_BtnContainer.RootObject);

    m_TweenList = new NGUITweenList();
    m_TweenList.Initialize(root, true);

    m_UI = new UIDeckSelectView(root, m_DeckList.Count, m_Type);
    m_UI.Setup(m_DeckList, m_Buddy, m_Type, m_CurrentDeckIndex, m_QuestId);

    m_DeckTutorialObject = GameObjectUtil.FindChildAll(root, "TeamLuckTutorial", true);
    m_TutorialOpenClose = new appUiOpenCloseController();
    m_TutorialOpenClose.Initialize(m_DeckTutorialObject, true);

    m_DragScrollViews = root.GetComponentsInChildren<UIDragScrollView>(true);

    NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(appUiOpenCloseController.OPEN_TWEEN_GROUP_ID);
    if (group != null) {
      group.Reset();
    }
    group = m_TutorialOpenClose.TweenList.GetGroup(TWEEN_DECK_TUTORIAL_OPEN);
    if (group != null) {
      group.Reset();
    }
    group = m_TweenList.GetGroup(appUiOpenCloseController.OPENED_TWEEN_GROUP_ID);
    if (group != null) {
      group.Play(true);
    }
  }

  /// <summary>
  /// Makes deckList.Count copies of the single Team template, names them Team01.., and places copy
  /// i at local x = i before every grid in the prefab is repositioned.
  /// </summary>
  private void CloneObjects(GameObject root, List<Deck> deckList) {
    GameObject deckObj = GameObjectUtil.FindChildAll(root, "Team", true);
    if (deckObj != null) {
      GameObject[] objs = appUIUtil.DuplicateObject(deckObj, deckList.Count);
      for (int i = 0; objs != null && i < objs.Length; ++i) {
        appUIUtil.GameObjectInitialize(objs[i], deckObj.transform.parent, "Team" + (i + 1).ToString("00"), Vector3.right * i);
      }
    }
    UIGrid[] grids = root.GetComponentsInChildren<UIGrid>(true);
    for (int i = 0; grids != null && i < grids.Length; ++i) {
      grids[i].Reposition();
    }
  }

  /// <summary>
  /// Wires buttons to touch events. Per-card buttons carry the card's list position in "deckIndex",
  /// and the arrow buttons carry -1 or +1 in "direction". The scroll view's center callback is also
  /// hooked to OnCenter.
  /// </summary>
  private void BindEvents(GameObject root) {
    GameObject scrollView = GameObjectUtil.FindChildAll(root, "ScrollView", true);
    UICenterOnChild centerOnChild = scrollView != null ? scrollView.GetComponentInChildren<UICenterOnChild>(true) : null;
    if (centerOnChild != null) {
      centerOnChild.onCenter = OnCenter;
    }
    m_CenterOnChild = centerOnChild;

    // 戻る.
    UIButton btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_Return", true);
    if (btnReturn != null) {
      m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.RETURN);
    }

    // チーム.
    for (int i = 0; scrollView != null && i < m_DeckList.Count; ++i) {
      GameObject obj = GameObjectUtil.FindChildAll(scrollView, "Team" + (i + 1).ToString("00"), true);
      if (obj == null) {
        continue;
      }
      for (int j = 0; j < UITeam.MEMBER_MAX; ++j) {
        btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(obj, "btn_deck" + (j + 1).ToString());
        if (btnReturn == null) {
          continue;
        }

        // Each slot button fires ORGANIZE on a tap and SHOW_STATUS when held. Both carry the deck
        // list position and the zero-based slot, matching btn_deck1..btn_deck4.
        NGUIButtonHoldExtention btnHold = m_BtnContainer.BindHoldButtonToEvent(btnReturn, TouchEvent.ORGANIZE);
        if (btnHold != null) {
          btnHold.SetHoldEvent(GetId(), TouchEvent.SHOW_STATUS);
          btnHold.values.SetField("deckIndex", i);
          btnHold.values.SetField("charIndex", j);
        }
      }

      btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(obj, "btn_FriendRental", true);
      if (btnReturn != null) {
        UIButtonViewMessage btn = m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.RENTAL);
        if (btn != null) {
          btn.values.SetField("deckIndex", i);
        }
      }

      btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(obj, "btn_OwnUnit", true);
      if (btnReturn != null) {
        m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.OWN_UNIT);
      }

      btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(obj, "Btn_LeaderDetail", true);
      if (btnReturn != null) {
        UIButtonViewMessage btn = m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.LEADER_INFO_OPEN);
        if (btn != null) {
          btn.values.SetField("deckIndex", i);
        }
      }
    }

    // スタート.
    btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_Start", true);
    if (btnReturn != null) {
      m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.START);
    }

    // ラップ設定.
    btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_LapSetting", true);
    if (btnReturn != null) {
      m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.LAP_SETTING);
    }

    // 矢印.
    btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_ArrowLeft", true);
    if (btnReturn != null) {
      UIButtonViewMessage btn = m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.ARROW);
      if (btn != null) {
        btn.values.SetField("direction", -1);
      }
    }
    btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_ArrowRight", true);
    if (btnReturn != null) {
      UIButtonViewMessage btn = m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.ARROW);
      if (btn != null) {
        btn.values.SetField("direction", +1);
      }
    }

    // 手持ちリーダー詳細.
    GameObject leaderInfo = GameObjectUtil.FindChildAll(root, "LeaderDetailWindow", true);
    if (leaderInfo != null) {
      btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(leaderInfo, "btn_UnitChange", true);
      if (btnReturn != null) {
        m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.LEADER_INFO_UNIT_CHANGE);
      }
      btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(leaderInfo, "btn_ToLeader", true);
      if (btnReturn != null) {
        m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.LEADER_INFO_LEADER_CHANGE);
      }
      btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(leaderInfo, "Btn_Return", true);
      if (btnReturn != null) {
        m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.LEADER_INFO_CLOSE);
      }
      btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(leaderInfo, "Btn_Close", true);
      if (btnReturn != null) {
        m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.LEADER_INFO_CLOSE);
      }
    }

    // パスワード.
    btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_Password", true);
    if (btnReturn != null) {
      m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.PASSWORD);
    }
    btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_Lock", true);
    if (btnReturn != null) {
      m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.LOCK);
    }

    // チーム編成チュートリアル.
    btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(root, "LuckTutorial_Btn", true);
    if (btnReturn != null) {
      m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.DECK_TUTORIAL_CLOSE);
    }
    // 自動周回確認画面.
    btnReturn = GameObjectUtil.FindChildComponentAll<UIButton>(root, "Btn_AutoPlay", true);
    if (btnReturn != null) {
      m_BtnContainer.BindButtonToEvent(btnReturn, TouchEvent.AUTO_LAP_TUTORIAL);
    }
  }

  /// <summary>
  /// Creates the loading overlay only when none exists; StateLoad_End destroys whichever instance
  /// is present.
  /// </summary>
  protected override void StateLoad_Begin(sysStateMachine state) {
    if (!NGUILoading.HasInstance()) {
      NGUILoading.Create("loading", false);
    }

    m_Requests.Add(GetId(), appAsset.loader.LoadBuiltin(true, PREFAB_NAME, null));
    state.proc = (int)LoadPhase.LOAD_PREFAB;
  }

  /// <summary>
  /// LOAD_PREFAB waits until no asset request is busy, then builds the objects and binds the
  /// events. ICON_SETUP keeps updating the UI until every icon is ready and then requests "idle".
  /// </summary>
  protected override void StateLoad_Main(sysStateMachine state) {
    switch ((LoadPhase)state.proc) {
      // 読み込み.
      case LoadPhase.LOAD_PREFAB: {
          if (m_Requests.IsBusy()) {
            break;
          }

          sysAssetLoader.RequestInfo request = m_Requests.Get(GetId());
          if (request != null) {
            m_BtnContainer = appUIUtil.SetupButtonContainer(request, GetId());
            SetupObjects(m_BtnContainer.RootObject);
            BindEvents(m_BtnContainer.RootObject);
          }

          state.proc = (int)LoadPhase.ICON_SETUP;
          break;
        }
      // アイコン初期化.
      case LoadPhase.ICON_SETUP: {
          m_UI.Update(sysTimerManager.DeltaTime);
          if (m_UI.IsIconSetuped()) {
            state.RequestState("idle");
            state.proc = (int)LoadPhase.END;
          }
          break;
        }
    }
  }

  protected override void StateLoad_End(sysStateMachine state) {
    if (NGUILoading.HasInstance()) {
      NGUILoading.Destroy();
    }
  }

  /// <summary>
  /// Re-reads BuddyData on every open, so a buddy picked in the friend rental view shows up when
  /// this screen opens again. The first-open scroll puts the selected list position in the center.
  /// </summary>
  protected override void StateOpen_Begin(sysStateMachine state) {
    // Buddy情報.
    m_Buddy = appHomeParams.Instance.BuddyData;
    m_UI.Setup(m_DeckList, m_Buddy, m_Type, m_CurrentDeckIndex, m_QuestId);

    // 初回時は選択カード位置を調整する.
    if (m_IsFirstOpen) {
      m_UI.SetScrollMoveRelative(m_CurrentDeckIndex);
      m_IsFirstOpen = false;
    }

    state.proc = (int)OpenPhase.OPEN_HOME_BACK;

    NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_RENTAL_BUTTON);
    if (group != null) {
      group.Play(true);
    }
  }

  /// <summary>
  /// Shows the home background and waits for it, hides the quest top background and waits for that,
  /// waits for icons, pauses briefly, and then runs the open tween and switches to "main". A
  /// missing view counts as already done.
  /// </summary>
  protected override void StateOpen_Main(sysStateMachine state) {
    switch ((OpenPhase)state.proc) {
      case OpenPhase.OPEN_HOME_BACK: {
          appHomeMainView view = viewController.GetView<appHomeMainView>();
          if (view != null) {
            view.SetBackgroundActive(true);
          }
          state.proc = (int)OpenPhase.OPEN_HOME_BAKC_WAIT;
          break;
        }
      case OpenPhase.OPEN_HOME_BAKC_WAIT: {
          appHomeMainView view = viewController.GetView<appHomeMainView>();
          if (view == null || view.isBackOpened) {
            state.proc = (int)OpenPhase.CLOSE_QUEST_BACK;
          }
          break;
        }
      case OpenPhase.CLOSE_QUEST_BACK: {
          appHomeQuestTopView view = viewController.GetView<appHomeQuestTopView>();
          if (view != null) {
            view.SetBackgroundActive(false);
          }
          state.proc = (int)OpenPhase.CLOSE_QUEST_BACK_WAIT;
          break;
        }
      case OpenPhase.CLOSE_QUEST_BACK_WAIT: {
          appHomeQuestTopView view = viewController.GetView<appHomeQuestTopView>();
          if (view == null || view.isBackClosed) {
            state.proc = (int)OpenPhase.ICON_SETUP;
            // state.time is reset when ICON_SETUP starts, so the 0.1 threshold in
            // CRUMPLE_PROVISION counts from there. If icon loading takes longer than that, the
            // open tween starts on the next step.
            state.time = 0f;
          }
          break;
        }
      case OpenPhase.ICON_SETUP: {
          m_UI.Update(sysTimerManager.DeltaTime);
          if (m_UI.IsIconSetuped()) {
            state.proc = (int)OpenPhase.CRUMPLE_PROVISION;
          }
          break;
        }
      case OpenPhase.CRUMPLE_PROVISION: {
          if (state.time > 0.1f) {
            m_OpenClose.Open();
            state.proc = (int)OpenPhase.OPEN;
          }
          break;
        }
      case OpenPhase.OPEN: {
          if (m_OpenClose.IsOpened) {
            m_State.RequestState("main");
            state.proc = (int)OpenPhase.END;
          }
          break;
        }
    }
  }

  /// <summary>
  /// Hides the home characters and opens the team-luck tutorial once, until its flag is saved in
  /// StateDeckTutorialClose_End.
  /// </summary>
  protected override void StateOpen_End(sysStateMachine state) {
    base.StateOpen_End(state);

    appHomeCharaManager.instance.SetDisp(false);

    // チュートリアルをしていない場合はチュートリアルの表示しておく.
    if (!appPlayerPrefs.IsTutorialFlag(TUTORIAL_KEY)) {
      state.RequestState("deckTutorialOpen");
    }
  }

  protected override void StateClose_Begin(sysStateMachine state) {
    m_OpenClose.Close();
  }

  protected override void StateClose_Main(sysStateMachine state) {
    if (m_OpenClose.IsClosed) {
      state.RequestState("idle");
    }
  }

  /// <summary>
  /// Saving on close keeps the last centered own deck selected the next time the screen is built.
  /// </summary>
  protected override void StateClose_End(sysStateMachine state) {
    base.StateClose_End(state);

    SaveDeckIndex();
  }

  /// <summary>
  /// The arrow loop plays only in main; the leader window and the confirm view stop it and play the
  /// arrow-out group.
  /// </summary>
  protected override void StateMain_Begin(sysStateMachine state) {
    base.StateMain_Begin(state);

    NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_ARROW_LOOP);
    if (group != null) {
      group.Play(true);
    }
  }

  protected override void StateMain_Main(sysStateMachine state) {
    base.StateMain_Main(state);
    m_UI.Update(sysTimerManager.DeltaTime);
  }

  protected override void StateMain_End(sysStateMachine state) {
    base.StateMain_End(state);
  }

  /// <summary>
  /// Activates the window before opening it, since StateLeaderInfoClose_End deactivates it after
  /// each close.
  /// </summary>
  private void StateLeaderInfoOpen_Begin(sysStateMachine state) {
    UILeaderInfo leaderInfo = m_UI.leaderInfo;
    if (leaderInfo != null) {
      leaderInfo.SetActive(true);
      leaderInfo.Open();
    }

    // Loop停止.
    NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_ARROW_LOOP);
    if (group != null) {
      group.Stop();
    }
    // 矢印を非表示.
    group = m_OpenClose.TweenList.GetGroup(TWEEN_ARROW_OUT);
    if (group != null) {
      group.Play(true);
    }
  }

  private void StateLeaderInfoOpen_Main(sysStateMachine state) {
    UILeaderInfo leaderInfo = m_UI.leaderInfo;
    if (leaderInfo == null || leaderInfo.isOpened) {
      state.RequestState("leaderInfoMain");
    }
    m_UI.Update(sysTimerManager.DeltaTime);
  }

  private void StateLeaderInfoMain_Begin(sysStateMachine state) {
    OnInputEnable();
  }

  private void StateLeaderInfoMain_Main(sysStateMachine state) {
    m_UI.Update(sysTimerManager.DeltaTime);
  }

  private void StateLeaderInfoMain_End(sysStateMachine state) {
    OnInputDisable();
  }

  private void StateLeaderInfoClose_Begin(sysStateMachine state) {
    UILeaderInfo leaderInfo = m_UI.leaderInfo;
    if (leaderInfo != null) {
      leaderInfo.Close();
    }

    // 矢印を表示.
    NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_ARROW_IN);
    if (group != null) {
      group.Play(true);
    }
  }

  /// <summary>
  /// Goes to m_NextState when a leader swap set it, otherwise to "main", and clears it so later
  /// closes return to main.
  /// </summary>
  private void StateLeaderInfoClose_Main(sysStateMachine state) {
    UILeaderInfo leaderInfo = m_UI.leaderInfo;
    if (leaderInfo == null || leaderInfo.isClosed) {
      string next = string.IsNullOrEmpty(m_NextState) ? "main" : m_NextState;
      state.RequestState(next);
      m_NextState = string.Empty;
    }
  }

  private void StateLeaderInfoClose_End(sysStateMachine state) {
    UILeaderInfo leaderInfo = m_UI.leaderInfo;
    if (leaderInfo != null) {
      leaderInfo.SetActive(false);
    }
  }

  private void StateLeaderInfoInnerOpen_Begin(sysStateMachine state) {
    UILeaderInfo leaderInfo = m_UI.leaderInfo;
    if (leaderInfo != null) {
      leaderInfo.InnerOpen();
    }
  }

  private void StateLeaderInfoInnerOpen_Main(sysStateMachine state) {
    m_UI.Update(sysTimerManager.DeltaTime);
    UILeaderInfo leaderInfo = m_UI.leaderInfo;
    if (leaderInfo == null || leaderInfo.isInnerOpend) {
      state.RequestState("leaderInfoMain");
    }
  }

  private void StateLeaderInfoInnerClose_Begin(sysStateMachine state) {
    UILeaderInfo leaderInfo = m_UI.leaderInfo;
    if (leaderInfo != null) {
      leaderInfo.InnerClose();
    }
  }

  /// <summary>
  /// After the inner close finishes, the End handler swaps the content and the state reopens the
  /// inner part; the outer window stays up the whole time.
  /// </summary>
  private void StateLeaderInfoInnerClose_Main(sysStateMachine state) {
    m_UI.Update(sysTimerManager.DeltaTime);
    UILeaderInfo leaderInfo = m_UI.leaderInfo;
    if (leaderInfo == null || leaderInfo.isInnerClosed) {
      state.RequestState("leaderInfoInnerOpen");
    }
  }

  /// <summary>
  /// Advances to the next character while the inner part is hidden. Without a buddy the index steps
  /// up and wraps to 0 past the last valid member or at Index.MAX; for example, with 3 valid
  /// members it goes 0, 1, 2, 0. With a buddy, reaching the last valid member or Index.MAX-1 shows
  /// the buddy next and sets the index to at least Index.MAX, so the following step wraps to 0.
  /// </summary>
  private void StateLeaderInfoInnerClose_End(sysStateMachine state) {
    UILeaderInfo leaderInfo = m_UI.leaderInfo;
    if (leaderInfo == null) {
      return;
    }
    Deck deck = m_DeckList[m_CurrentDeckIndex];
    appPlayerPrefs.UserDeckParam deckParam = deck.deckParam;
    if (deckParam == null) {
      return;
    }
    int validCount = deckParam.GetValidMemberCount();

    if (m_Buddy != null) {
      if (m_CurrentLeaderInfoIndex == (validCount - 1) || m_CurrentLeaderInfoIndex == ((int)appPlayerPrefs.UserDeckParam.Index.MAX - 1)) {
        m_CurrentLeaderInfoIndex = Mathf.Max((int)appPlayerPrefs.UserDeckParam.Index.MAX, validCount);
        leaderInfo.Setup(m_Buddy, validCount + 1);
      }
      else {
        bool isEnd = m_CurrentLeaderInfoIndex >= ((int)appPlayerPrefs.UserDeckParam.Index.MAX) ||
                      m_CurrentLeaderInfoIndex >= validCount - 1;
        m_CurrentLeaderInfoIndex = isEnd ? 0 : m_CurrentLeaderInfoIndex + 1;
        leaderInfo.Setup(deckParam.GetParam(m_CurrentLeaderInfoIndex), m_CurrentLeaderInfoIndex, validCount + ((m_Buddy != null) ? 1 : 0));
      }
    }
    else {
      bool isEnd = m_CurrentLeaderInfoIndex >= ((int)appPlayerPrefs.UserDeckParam.Index.MAX) ||
                    m_CurrentLeaderInfoIndex >= validCount - 1;
      m_CurrentLeaderInfoIndex = isEnd ? 0 : m_CurrentLeaderInfoIndex + 1;
      leaderInfo.Setup(deckParam.GetParam(m_CurrentLeaderInfoIndex), m_CurrentLeaderInfoIndex, validCount + ((m_Buddy != null) ? 1 : 0));
    }
  }

  /// <summary>
  /// Pushes the password view; StatePassword_Main returns to "main" once that view no longer
  /// exists.
  /// </summary>
  private void StatePassword_Begin(sysStateMachine state) {
    viewController.Push("multiPassword", new appHomeQuestMultiPassword("multiPassword"));
  }

  private void StatePassword_Main(sysStateMachine state) {
    appHomeQuestMultiPassword view = viewController.GetView<appHomeQuestMultiPassword>();
    if (view == null) {
      state.RequestState("main");
    }
  }

  /// <summary>
  /// Refreshes the password panel from prefs, picking up what the password view saved.
  /// </summary>
  private void StatePassword_End(sysStateMachine state) {
    m_UI.SetPassword(appPlayerPrefs.multiRoomPasscode, m_Type, appPlayerPrefs.multiRoomPassEnable);
  }

  private void StateDeckTutorialOpen_Begin(sysStateMachine state) {
    if (m_DeckTutorialObject != null) {
      m_DeckTutorialObject.SetActive(true);
    }
    m_TutorialOpenClose.Open(TWEEN_DECK_TUTORIAL_OPEN);
  }

  private void StateDeckTutorialOpen_Main(sysStateMachine state) {
    if (m_TutorialOpenClose.IsOpened) {
      state.RequestState("deckTutorialMain");
    }
  }

  private void StateDeckTutorialMain_Begin(sysStateMachine state) {
    OnInputEnable();
  }

  private void StateDeckTutorialMain_Main(sysStateMachine state) {}

  private void StateDeckTutorialMain_End(sysStateMachine state) {
    OnInputDisable();
  }

  private void StateDeckTutorialClose_Begin(sysStateMachine state) {
    m_TutorialOpenClose.Close(TWEEN_DECK_TUTORIAL_CLOSE);
  }

  private void StateDeckTutorialClose_Main(sysStateMachine state) {
    if (m_TutorialOpenClose.IsClosed) {
      state.RequestState("main");
    }
  }

  /// <summary>
  /// The flag is saved only when the tutorial is closed, so leaving the screen before that shows it
  /// again on the next open.
  /// </summary>
  private void StateDeckTutorialClose_End(sysStateMachine state) {
    appPlayerPrefs.SetTutorialFlag(TUTORIAL_KEY, true);
    appPlayerPrefs.SaveTutorial();

    if (m_DeckTutorialObject != null) {
      m_DeckTutorialObject.SetActive(false);
    }
  }

  /// <summary>
  /// Builds a single-button window from the message table and waits in StateAutoLapTutorial_Main
  /// until it is gone.
  /// </summary>
  private void StateAutoLapTutorial_Begin(sysStateMachine state) {
    appCommonWindowView view = new appCommonWindowView("autoLapTutorial", appCommonWindowView.WindowType.SINGLE);
    if (view != null) {
      string title = string.Empty;
      string message = string.Empty;
      appMessageParam.MessageSet ms = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Quest", "AutoLapTutorial");
      if (ms != null) {
        title = ms.GetString("title");
        message = ms.GetString("message");
      }
      string ok = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");

      view.SetTitle(title);
      view.SetMessage(message);
      view.SetButtonLabel(ok);

      viewController.Push(view.GetId(), view);
    }
  }

  private void StateAutoLapTutorial_Main(sysStateMachine state) {
    appCommonWindowView view = viewController.GetView<appCommonWindowView>();
    if (view == null) {
      state.RequestState("main");
    }
  }

  /// <summary>
  /// Blocks input, card dragging and the rental buttons while the two slots animate, so the deck
  /// cannot change or scroll mid-swap.
  /// </summary>
  private void StateUnitMove_Begin(sysStateMachine state) {
    OnInputDisable();
    for (int i = 0; i < m_DragScrollViews.Length; ++i) {
      m_DragScrollViews[i].enabled = false;
    }
    m_UI.DisableRentalButtons();
  }

  /// <summary>
  /// When no animation reports "move", the card is rebuilt from the swapped deck, the moved
  /// transforms are put back at their base positions, and the list is emptied before returning to
  /// main.
  /// </summary>
  private void StateUnitMove_Main(sysStateMachine state) {
    m_UI.Update(sysTimerManager.DeltaTime);
    m_AnimList.ForEach(o => o.Update());
    int index = m_AnimList.FindIndex(o => o.IsMove);

    if (index < 0) {
      m_UI.Setup(m_DeckList, m_Buddy, m_Type, m_CurrentDeckIndex, m_QuestId);
      m_AnimList.ForEach(o => o.PositionReset());
      m_AnimList.Clear();
      state.RequestState("main");

      // 効果音再生.
      appSoundManager.instance.PlaySE("btnNext");
    }
  }

  /// <summary>
  /// Restores the rental buttons from each team's stored buddy flag and re-enables dragging.
  /// </summary>
  private void StateUnitMove_End(sysStateMachine state) {
    m_UI.RefreshRentalButtons();
    for (int i = 0; i < m_DragScrollViews.Length; ++i) {
      m_DragScrollViews[i].enabled = true;
    }
  }

  private void StateConfirm_Begin(sysStateMachine state) {
    // Loop停止.
    NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_ARROW_LOOP);
    if (group != null) {
      group.Stop();
    }
    // 矢印を非表示.
    group = m_OpenClose.TweenList.GetGroup(TWEEN_ARROW_OUT);
    if (group != null) {
      group.Play(true);
    }

    group = m_OpenClose.TweenList.GetGroup(TWEEN_RENTAL_BUTTON);
    if (group != null) {
      group.Stop();
    }
  }

  /// <summary>
  /// Polled from UpdateBackground too, because the confirm view is pushed on top of this one.
  /// </summary>
  private void StateConfirm_Main(sysStateMachine state) {
    appHomeQuestConfirmView qconf = viewController.GetView<appHomeQuestConfirmView>();
    if (qconf == null) {
      // 確認画面が閉じたら、戻る.
      state.RequestState("confirmClose");
    }
  }

  /// <summary>
  /// Stops background updates once the confirm state is left.
  /// </summary>
  private void StateConfirm_End(sysStateMachine state) {
    m_IsUpdateBackground = false;
  }

  private void StateConfirmClose_Begin(sysStateMachine state) {
    // 矢印を表示.
    NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_ARROW_IN);
    if (group != null) {
      group.Play(true);
    }

    group = m_OpenClose.TweenList.GetGroup(TWEEN_RENTAL_BUTTON);
    if (group != null) {
      group.Play(true);
    }
  }

  /// <summary>
  /// Returns to main only after the arrow-in tween group reports it is disabled, which is its
  /// finished state here.
  /// </summary>
  private void StateConfirmClose_Main(sysStateMachine state) {
    // 矢印が表示されたら、戻る.
    NGUITweenList.Group group = m_OpenClose.TweenList.GetGroup(TWEEN_ARROW_IN);
    if (group != null && group.IsDisable()) {
      state.RequestState("main");
    }
  }

  public override void OnActiveEnable () {
    base.OnActiveEnable();
  }

  /// <summary>
  /// Keeps m_CurrentDeckIndex in step with the centered card and plays the sound only when the
  /// selection changes. The page total is ownDeckNum, which excludes the record deck.
  /// </summary>
  private void OnCenter(GameObject center) {
    int selectIndex = m_UI.GetCurrentIndex(center);
    m_UI.OnCenter(m_DeckList[selectIndex], selectIndex, appPlayerPrefs.ownDeckNum);

    if (selectIndex != m_CurrentDeckIndex) {
      // 効果音再生.
      appSoundManager.instance.PlaySE("btnNext");
    }
    m_CurrentDeckIndex = selectIndex;
  }

  /// <summary>
  /// Clears the sortie party so leaving this screen does not keep a previously chosen team for a
  /// later quest.
  /// </summary>
  protected override bool OnTouchReturn(sysEventController.Message msg) {
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnBack", 1.0f);

    appPlayerPrefs.sortieParty = null;

    return base.OnTouchReturn(msg);
  }

  /// <summary>
  /// Tapping the buddy slot while a buddy is rented opens the friend rental view instead of the
  /// organize list. Otherwise the organize view receives the deck, the slot, the saved deck index
  /// and the record flag.
  /// </summary>
  private bool OnOrganize(sysEventController.Message msg) {
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext", 1.0f);

    int deckIndex = msg.valueList.GetFieldInt("deckIndex");
    int charIndex = msg.valueList.GetFieldInt("charIndex");
    if (m_Buddy != null && charIndex == (int)appPlayerPrefs.UserDeckParam.Index.MAX) {
      // 助っ人レンタル中は借りた子を表示する.
      OnRental(null);
      return false;
    }

    appHomeUnitListView view = new appHomeUnitListView("unitList", appHomeUnitListView.WindowType.ORGANIZE);

    Deck deck = m_DeckList[deckIndex];
    view.SetDeckData(deck.deckParam, charIndex, deck.index, deck.isRecord, m_QuestId);
    viewController.ClosePush(view.GetId(), view);
    return false;
  }

  /// <summary>
  /// Ignored outside the main state, so taps during the popup or animations do nothing.
  /// </summary>
  private bool OnRental(sysEventController.Message msg) {

    if (!isMainState)
    {
      return false;
    }

    viewController.ClosePush("friendRental", new appHomeQuestFriendSelectView("friendRental"));
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext");
    return false;
  }

  /// <summary>
  /// Drops the rented buddy both in shared params and locally, then rebuilds every card so the
  /// deck's own member returns to the buddy slot.
  /// </summary>
  private bool OnOwnUnit(sysEventController.Message msg) {
    appHomeParams.Instance.BuddyData = null;
    m_Buddy = null;
    m_UI.Setup(m_DeckList, m_Buddy, m_Type, m_CurrentDeckIndex, m_QuestId);
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext");
    return false;
  }

  /// <summary>
  /// The buddy slot opens the buddy's status by user id. Other slots open the member's own data
  /// when the deck has a member there.
  /// </summary>
  private bool OnShowStatus (sysEventController.Message msg) {
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext", 1.0f);

    int deckIndex = msg.valueList.GetFieldInt("deckIndex");
    int charIndex = msg.valueList.GetFieldInt("charIndex");

    appHomeUnitStatusView view = null;
    if (m_Buddy != null && charIndex == (int)appPlayerPrefs.UserDeckParam.Index.MAX) {
      view = new appHomeUnitStatusView("unitStatus", m_Buddy.user_id, appHomeUnitStatusView.ViewMode.BUDDY);
      viewController.Push(view.GetId(), view);
      return false;
    }

    appPlayerPrefs.UserDeckParam deck = m_DeckList[deckIndex].deckParam;
    appPlayerPrefs.UserDeckParam.MemberParam param = (deck != null) ? deck.GetParam(charIndex) : null;
    if (param != null)
    {
      view = new appHomeUnitStatusView("unitStatus", param.id, appHomeUnitStatusView.ViewMode.DATA);
      viewController.Push(view.GetId(), view);
    }
    return false;
  }

  /// <summary>
  /// Builds the sortie from the current deck; SetupCurrentDeck may reject the team and show an
  /// alert instead. The deck index is saved before the scene moves on.
  /// </summary>
  private bool OnStart(sysEventController.Message msg) {

    if (!isMainState)
    {
      return false;
    }
    if (!SetupCurrentDeck()) {
      return false;
    }
    // カレントのデッキインデックスを保存.
    SaveDeckIndex();

    // The outgoing party is the deck list entry at the current list position, which may be the
    // record deck.
    appPlayerPrefs.sortieParty = m_DeckList[m_CurrentDeckIndex].deckParam;

    // Multiplayer goes straight to the multi-room view: as guest from the home MULTI button's deck
    // select, otherwise as host ("multi_rec" set or not: the view has no other host mode). Solo
    // pushes the confirm view on top and waits for it in "confirm".
    bool isMulti = appCommon.instance.valueList.GetFieldBool("multi");
    if (isMulti) {
      bool isReconnect = appCommon.instance.valueList.GetFieldBool("multi_rec");
      appHomeQuestMultiView.ViewMode mode = (m_Type == ViewType.QUEST_MULTI_GUEST)
          ? appHomeQuestMultiView.ViewMode.GUEST : appHomeQuestMultiView.ViewMode.HOST;
      viewController.ClosePush("multiQuest", new appHomeQuestMultiView("multiQuest", mode));

    } else {
      // 確認画面.
      viewController.Push("questConfirm", new appHomeQuestConfirmView("questConfirm"));
      m_State.RequestState("confirm");
      m_IsUpdateBackground = true;
    }

    // マップめくりのラストチェック.
    appCommon.instance.valueList.SetField("quest", appHomeParams.Instance.QuestId);
    appCommon.instance.valueList.SetField("map", string.Empty);

    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext");
    return false;
  }

  /// <summary>
  /// Same checks and sortie setup as OnStart, but always moves on to the lap setting view.
  /// </summary>
  private bool OnLapSetting(sysEventController.Message msg) {

    if (!isMainState)
    {
      return false;
    }
    if (!SetupCurrentDeck()) {
      return false;
    }
    // カレントのデッキインデックスを保存.
    SaveDeckIndex();

    appPlayerPrefs.sortieParty = m_DeckList[m_CurrentDeckIndex].deckParam;

    // 周回設定へ.
    viewController.ClosePush("lapSetting", new appHomeQuestLapSettingView("lapSetting"));

    // マップめくりのラストチェック.
    appCommon.instance.valueList.SetField("quest", appHomeParams.Instance.QuestId);
    appCommon.instance.valueList.SetField("map", string.Empty);

    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext");
    return false;
  }


  /// <summary>
  /// Wraps the target around the deck list. With 4 entries, position 0 with direction -1 gives -1 +
  /// 4 = 3, and position 3 with +1 gives 4 - 4 = 0. OnCenter then updates the current index when
  /// the scroll settles.
  /// </summary>
  private bool OnArrow(sysEventController.Message msg) {

    if (!isMainState)
    {
      return false;
    }

    if (m_CenterOnChild == null) {
      return false;
    }
    int direction = msg.valueList.GetFieldInt("direction");
    int index = m_CurrentDeckIndex + direction;

    int maxNum = m_DeckList.Count;
    if (index < 0) {
      index += maxNum;
    }
    if (index >= maxNum) {
      index -= maxNum;
    }

    UITeam team = m_UI.GetTeam(index);
    if (team == null) {
      return false;
    }

    m_CenterOnChild.CenterOn(team.rootObject.transform);
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext");
    return false;
  }

  /// <summary>
  /// Centers the tapped card when it is not the current one. Then it opens the window on that
  /// deck's first member, provided that member is valid. memberNum adds one for a rented buddy so
  /// the change button can reach it.
  /// </summary>
  private bool OnLeaderInfoOpen(sysEventController.Message msg) {

    if (!isMainState)
    {
      return false;
    }
    int selectIndex = msg.valueList.GetFieldInt("deckIndex");

    // 選択中カードを中央に持ってくる.
    if (m_CenterOnChild != null && selectIndex != m_CurrentDeckIndex) {
      UITeam team = m_UI.GetTeam(selectIndex);
      if (team != null) {
        m_CenterOnChild.CenterOn(team.rootObject.transform);
      }
    }

    appPlayerPrefs.UserDeckParam deckParam = m_DeckList[selectIndex].deckParam;
    appPlayerPrefs.UserDeckParam.MemberParam leader = (deckParam != null) ? deckParam.GetParam(0) : null;
    if (leader == null || !leader.isValid) {
      return false;
    }
    m_CurrentLeaderInfoIndex = 0;

    UILeaderInfo leaderInfo = m_UI.leaderInfo;
    if (leaderInfo != null) {
      int validCount = deckParam.GetValidMemberCount();
      int memberNum = validCount + ((m_Buddy != null) ? 1 : 0);
      leaderInfo.Setup(leader, 0, memberNum);
    }

    state.RequestState("leaderInfoOpen");
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext");
    return false;
  }

  /// <summary>
  /// Only accepted while the window is fully open and taking input.
  /// </summary>
  private bool OnLeaderInfoClose(sysEventController.Message msg) {
    if (m_State.GetCurrentStateName() != "leaderInfoMain") {
      return false;
    }

    state.RequestState("leaderInfoClose");
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnBack");
    return false;
  }

  /// <summary>
  /// Starts the inner close; the content switches in StateLeaderInfoInnerClose_End.
  /// </summary>
  private bool OnLeaderInfoUnitChange(sysEventController.Message msg) {
    if (m_State.GetCurrentStateName() != "leaderInfoMain") {
      return false;
    }

    state.RequestState("leaderInfoInnerClose");
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext");
    return false;
  }

  /// <summary>
  /// Makes the character shown in the window the deck's leader by swapping it with the member at
  /// slot 0 and marking slot Index.LEADER as leader. The handlers above treat slot 0 as the leader.
  /// </summary>
  private bool OnLeaderInfoLeaderChange(sysEventController.Message msg) {
    if (m_State.GetCurrentStateName() != "leaderInfoMain") {
      return false;
    }
    appPlayerPrefs.UserDeckParam deckParam = m_DeckList[m_CurrentDeckIndex].deckParam;
    if (deckParam == null) {
      return false;
    }
    appPlayerPrefs.UserDeckParam.MemberParam currentLeader = deckParam.GetParam(0);
    appPlayerPrefs.UserDeckParam.MemberParam selectedLeader = deckParam.GetParam(m_CurrentLeaderInfoIndex);
    if (currentLeader == null || !currentLeader.isValid || selectedLeader == null || !selectedLeader.isValid) {
      return false;
    }
    // Both values are read before either Add call, so the two members trade slots; writing the
    // leader first would lose the selected member.
    deckParam.Add(m_CurrentLeaderInfoIndex, currentLeader);
    deckParam.Add((int)appPlayerPrefs.UserDeckParam.Index.LEADER, selectedLeader);
    deckParam.SetLeader((int)appPlayerPrefs.UserDeckParam.Index.LEADER);

    // アニメーションをよしなに追加していく.
    UITeam team = m_UI.GetTeam(m_CurrentDeckIndex);
    if (team != null) {
      UIChara currentChara = team.GetChara((int)appPlayerPrefs.UserDeckParam.Index.LEADER);
      UIChara selectedChara = team.GetChara(m_CurrentLeaderInfoIndex);
      if (currentChara != null && currentChara.rootObject != null
          && selectedChara != null && selectedChara.rootObject != null) {
        // Each slot moves toward the other's current position; UIAnimation snaps both back
        // afterwards and the rebuilt card shows the swapped contents.
        m_AnimList.Add(new UIAnimation(currentChara.rootObject.transform, selectedChara.rootObject.transform.position));
        m_AnimList.Add(new UIAnimation(selectedChara.rootObject.transform, currentChara.rootObject.transform.position));
      }
    }

    // m_NextState is read only when the close finishes, so it can be set after the request; the
    // window then closes into "unitMove".
    m_State.RequestState("leaderInfoClose");
    m_NextState = "unitMove";
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext");
    return false;
  }

  private bool OnPassward(sysEventController.Message msg) {

    if (!isMainState)
    {
      return false;
    }

    state.RequestState("password");
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext");
    return false;
  }

  /// <summary>
  /// Toggling the lock needs a non-negative passcode; the new state is shown immediately in the
  /// panel.
  /// </summary>
  private bool OnLock(sysEventController.Message msg) {

    if (!isMainState)
    {
      return false;
    }

    if (appPlayerPrefs.multiRoomPasscode < 0) {
      return false;
    }
    appPlayerPrefs.multiRoomPassEnable = !appPlayerPrefs.multiRoomPassEnable;
    m_UI.SetPassword(appPlayerPrefs.multiRoomPasscode, m_Type, appPlayerPrefs.multiRoomPassEnable);
    // 効果音再生.
    appSoundManager.instance.PlaySE("btnNext");
    return false;
  }

  /// <summary>
  /// Accepted only while the tutorial is fully open, so repeated taps during its tweens are
  /// ignored.
  /// </summary>
  private bool OnDeckTutorialClose(sysEventController.Message msg) {
    string currentState = m_State.GetCurrentStateName();
    if (currentState != "deckTutorialMain") {
      return false;
    }
    appSoundManager.instance.PlaySE("btnNext", 1.0f);
    m_State.RequestState("deckTutorialClose");
    return false;
  }

  private bool OnAutoLapTutorial(sysEventController.Message msg) {

    if (!isMainState)
    {
      return false;
    }

    state.RequestState("autoLapTutorial");
    appSoundManager.instance.PlaySE("btnNext", 1.0f);

    return false;
  }

  /// <summary>
  /// Repairs the current deck and requires four members counting the buddy. For example, 3 valid
  /// members without a buddy show the alert and return false, while 3 plus a buddy continue. It
  /// then refills the shared player description slot by slot.
  /// </summary>
  private bool SetupCurrentDeck() {
    Deck deck = m_DeckList[m_CurrentDeckIndex];
    appPlayerPrefs.UserDeckParam deckParam = deck.deckParam;
    if (deckParam == null) {
      return false;
    }

    deckParam.CheckAndRepairData();
    int validCount = deckParam.GetValidMemberCount();
    if (m_Buddy != null) {
      ++validCount;
    }
    if (validCount < 4) {
      appCommonWindowView window = new appCommonWindowView("wrongTeam", appCommonWindowView.WindowType.SINGLE);
      if (window != null) {
        appMessageParam.MessageSet ms = appMessageParam.GetMessageSet(appMessageParam.Category.UI, "Quest", "Alert");
        if (ms != null) {
          window.SetTitle(ms.GetString("title"));
          window.SetMessage(ms.GetString("message"));
        }
        appMessageParam.MessageSet ms2 = appLocalMessageParam.GetMessageSet(appLocalMessageParam.Category.COMMON, "System", "base");
        if (ms2 != null) {
          window.SetButtonLabel(ms2.GetString("ok"));
        }
        viewController.Push(window.GetId(), window);

        // 効果音再生.
        appSoundManager.instance.PlaySE("btnNext");
      }

      return false;
    }

    appCommon.instance.playerDesc.Clear();
    appTeamPlayer.Desc playerDesc = appCommon.instance.playerDesc;
    // The buddy slot records the buddy's leader character and friend user id, never as leader.
    // Other slots record the member's data with slot 0 flagged as leader, and members whose data
    // is not found are left out.
    for (int j = 0; j < UITeam.MEMBER_MAX; ++j) {
      if (j == (int)appPlayerPrefs.UserDeckParam.Index.MAX && m_Buddy != null) {
        var leader = m_Buddy.data.friend_user.leader_user_char;
        playerDesc.Add(j, (int)leader.level, leader.char_id.ToString(), leader.id, false, m_Buddy.data.friend_user.id);

      } else {
        appPlayerPrefs.UserDeckParam.MemberParam member = deck.deckParam.GetParam (j);
        appNetworkElement.DataChara data;
        if (!appPlayerPrefs.TryGetCharaData(member.id, out data)) {
          continue;
        }
        bool isLeader = (j == 0); //// NOTICE: リーダーはデッキの先頭キャラ
        playerDesc.Add(j, (int)data.level, data.char_id.ToString(), data.id, isLeader);
      }
    }
    return true;
  }

  /// <summary>
  /// Stores the own-deck index behind the current list position, not the position itself.
  /// Out-of-range positions and the record deck leave the saved selection unchanged. The home view
  /// then reloads its current-deck characters.
  /// </summary>
  private void SaveDeckIndex() {
    if (m_CurrentDeckIndex < 0) {
      return;
    }
    if (m_CurrentDeckIndex >= m_DeckList.Count) {
      return;
    }
    if (m_DeckList[m_CurrentDeckIndex].isRecord) {
      return;
    }

    // カレントインデックスを保存.
    appPlayerPrefs.selectedDeckIndex = m_DeckList[m_CurrentDeckIndex].index;
    appPlayerPrefs.SavePlayer();

    appHomeMainView homeView = viewController.GetView<appHomeMainView>();
    if (homeView != null) {
      homeView.RefreshCurrentDeckCharaLoad();
    }
  }
}
