/*
 * Shows event quest details: a target character on the left, up to eight characters from
 * appUIUtil.GetCharaId on the right, and a material balloon that opens while a right-side icon is
 * held. Loading waits for the character icon atlas, loads the prefab, clones the icon slots, fills
 * them and binds the hold buttons. The root is then hidden and the view waits until every icon
 * reports it is set up before going idle. The inner UIEventQuestDetails groups UITarget
 * (LeftSide), UITaker (RightSide) and UIBalloon (Information), and forwards Update, Release and
 * the setup checks to them. Opening and closing show or hide the root around the controller's
 * tweens, and Release unloads the atlas that loading requested.
 */
using UnityEngine;

public class appHomeEventQuestDetailsView : sysViewBase
{
    private readonly string RESOURCE_PATH = "Prefabs/UI/Quest/Panel_EventQuestDetails.prefab";

    private appUIButtonContainer m_BtnContainer = null;
    private appUiOpenCloseController m_OpenClose = null;

    private UIEventQuestDetails m_UI = null;

    /// <summary>
    /// MAX sizes the handler table in Initialize.
    /// </summary>
    private enum TouchEvent
    {
        RETURN,
        OPEN_MATERIAL,
        CLOSE_MATERIAL,
        DUMMY,

        MAX,
    }

    /*
     *
     *  ConstructorMethods
     * 
     */
    public appHomeEventQuestDetailsView( string id ) : base( id )
    {

    }

    /*
     *
     *  PublicMethods
     * 
     */
    public override void Initialize( sysViewController controller )
    {
        base.Initialize( controller );

        touchEvent.Initialize( (int)TouchEvent.MAX );
        touchEvent.SetProcess( (int)sysViewEvent.Event.AUTO, TouchEvent.RETURN, OnTouchReturn );
        touchEvent.SetProcess( (int)sysViewEvent.Event.AUTO, TouchEvent.OPEN_MATERIAL, OnOpenMaterial );
        touchEvent.SetProcess( (int)sysViewEvent.Event.AUTO, TouchEvent.CLOSE_MATERIAL, OnCloseMaterial );
        // DUMMY is the plain tap event of the hold buttons and its handler does nothing. The real
        // work runs on the hold and hold-end events bound in BindEvent.
        touchEvent.SetProcess( (int)sysViewEvent.Event.AUTO, TouchEvent.DUMMY, OnDummy );
    }

    public override void Update()
    {
        base.Update();

        if( m_UI != null )
        {
            m_UI.Update();
        }
    }

    /// <summary>
    /// The order matters. The clones must exist before SetupUI, because the UITaker constructor
    /// finds icons by scanning Icon01, Icon02 and so on. BindEvent then binds the same numbered
    /// icons.
    /// </summary>
    private void ObjectSetup()
    {
        // オブジェクト複製.
        CloneObjects();

        // 汎用UI設定.
        SetupUI();

        // UIイベント設定.
        BindEvent();

    }

    /// <summary>
    /// The template "Icon" under Taker is duplicated up to eight times, with the count taken from
    /// the length of the id list.
    /// </summary>
    private void CloneObjects()
    {
        // 選出キャラ数を元に適性キャラオブジェクト複製.
        long[] ids = appUIUtil.GetCharaId();

        GameObject taker = GameObjectUtil.FindChildAll( m_BtnContainer.RootObject, "Taker", true );
        GameObject original = taker != null ? GameObjectUtil.FindChildAll( taker, "Icon", true ) : null;

        if( original != null )
        {
            GameObject[] clones = appUIUtil.DuplicateObject( original, Mathf.Min( ids.Length, 8 ) );
            for( int i = 0;i < clones.Length;++i )
            {
                // The names Icon01, Icon02 and so on are the ones UITaker and BindEvent search
                // for, and the scan stops at the first missing number.
                clones[ i ].name = "Icon" + ( i + 1 ).ToString( "00" );
                // Each clone gets a distinct placeholder x position. The grid Reposition below
                // then lays them out.
                clones[ i ].transform.localPosition = Vector3.right * (float)i;
            }
        }
        
        UIGrid[] grids = m_BtnContainer.RootObject.GetComponentsInChildren<UIGrid>(true);
        foreach(var grid in grids)
        {
            grid.Reposition();
        }
    }

    private void SetupUI()
    {

        // ids[0] is read without a length check, so the id list is expected to hold at least one
        // entry.
        long[] ids = appUIUtil.GetCharaId();

        int pos = 0;

        m_UI = new UIEventQuestDetails( m_BtnContainer.RootObject );

        // ターゲット.
        m_UI.Target.SetParamId( (int)ids[ pos++ ] );

        // The remaining ids fill the taker slots, with at most eight. For example, five ids put
        // ids[1] to ids[4] into slots 0 to 3. Twelve ids fill slots 0 to 7 with ids[1] to ids[8].
        for( int i = 0;i < Mathf.Min( ids.Length - 1, 8 );++i )
        {
            m_UI.Taker.SetParamId( i, (int)ids[ pos++ ] );
        }

        // The balloon starts hidden and is shown only by OnOpenMaterial.
        m_UI.Balloon.SetActivateForce( false );

        // Setup runs after the target and takers have their ids, because it copies the target's
        // name and checks whether any taker got data.
        m_UI.Setup();
    }

    private void BindEvent()
    {
        // 戻る.
        m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN, "btnBack", 1.0f); 

        // 詳細ボタン イベント設定.
        {
            int pos = 1;

            // This walks the same Icon01, Icon02 and so on sequence, stopping at the first missing
            // number.
            UIButton btn = GameObjectUtil.FindChildComponentAll<UIButton>( m_BtnContainer.RootObject, "Icon" + pos.ToString( "00" ), true );
            while( btn != null )
            {
                NGUIButtonHoldExtention holdBtn = m_BtnContainer.BindHoldButtonToEvent(btn, TouchEvent.DUMMY);
                if( holdBtn != null )
                {
                    // A hold check time of 0 makes the hold event fire as soon as the icon is
                    // pressed. Releasing it sends CLOSE_MATERIAL, which closes the balloon.
                    holdBtn.m_HoldCheckTime = 0.0f;
                    holdBtn.SetHoldEvent( GetId(), TouchEvent.OPEN_MATERIAL );
                    holdBtn.SetHoldEndEvent( GetId(), TouchEvent.CLOSE_MATERIAL );
                    holdBtn.SetSESettingDefault( "btnNext", 1.0f );
                    holdBtn.SetSESettingEnd( "btnNext", 1.0f );
                    // The stored index is zero-based and matches UITaker's icon order.
                    // OnOpenMaterial reads it to position the balloon.
                    holdBtn.values.SetField( "index", pos - 1 );
                }

                btn = GameObjectUtil.FindChildComponentAll<UIButton>( m_BtnContainer.RootObject, "Icon" + (++pos).ToString( "00" ), true);
            }
        }
    }

    /*
     *
     *  Override PublicMethods
     * 
     */
    public override void Release()
    {
        base.Release();

        if( m_UI != null )
        {
            m_UI.Release();
            m_UI = null;
        }

        if( m_BtnContainer != null )
        {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        // This pairs with the AtlasLoad in StateLoad_Begin.
        appUIAtlasContainer.instance.Unload( "atlas_charactericondivision" );
    }

    /*
     *
     *  Override StateMethods
     * 
     */
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        appUIAtlasContainer.instance.AtlasLoad( "atlas_charactericondivision", true );
    }

    protected override void StateLoad_Main(sysStateMachine state)
    {
        switch( state.proc )
        {
            // Phase 0 waits for the atlas before it requests the prefab. Phase 10 waits for the
            // prefab and builds the UI. Phase 20 waits for the icons. Phase 100 matches no case,
            // so nothing further happens after idle is requested.
            case 0:
            {
                if( !appUIAtlasContainer.instance.IsBusy() )
                {
                    m_Requests.Add( GetId(), appAsset.loader.LoadBuiltin( true, RESOURCE_PATH, null ) );
                    state.proc = 10;
                }
            }
            break;

            case 10:
            {
                if( m_Requests.IsLoaded() )
                {
                    sysAssetLoader.RequestInfo req = m_Requests.Get( GetId() );
                    if( req != null )
                    {
                        m_BtnContainer = appUIUtil.SetupButtonContainer(req, GetId());

                        m_OpenClose = new appUiOpenCloseController();
                        m_OpenClose.Initialize( m_BtnContainer.RootObject );
                    
                        ObjectSetup();

                        // The root stays hidden until StateOpen_Begin reactivates it.
                        m_BtnContainer.RootObject.SetActive( false );
                        state.proc = 20;
                    }
                }
            }
            break;

            case 20:
            {
                // The icons are ticked here so that they can finish their setup while the view is
                // still loading.
                m_UI.Update();

                if( m_UI.IsIconsSetuped() )
                {
                    state.RequestState("idle");
                    state.proc = 100;
                }
            }
            break;
        }
    }

    protected override void StateLoad_End(sysStateMachine state)
    {

    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // The root was hidden after loading and after the last close, so it must be active before
        // the open tween plays.
        m_BtnContainer.RootObject.SetActive( true );

        m_OpenClose.Open();
    }
    
    protected override void StateOpen_Main(sysStateMachine state)
    {
        if( m_OpenClose.IsOpened )
        {
            state.RequestState( "main" );
        }
    }
    
    protected override void StateOpen_End(sysStateMachine state)
    {
        m_OpenEnd = true;
    }

    protected override void StateClose_Begin(sysStateMachine state)
    {
        m_OpenClose.Close();
    }
    
    protected override void StateClose_Main(sysStateMachine state)
    {
        if( m_OpenClose.IsClosed )
        {
            state.RequestState( "idle" );
        }
    }
    
    protected override void StateClose_End(sysStateMachine state)
    {
        m_CloseEnd = true;

        // Hiding the root after the close tween returns the view to its state after loading.
        m_BtnContainer.RootObject.SetActive( false );
    }

    private bool OnOpenMaterial(sysEventController.Message msg)
    {
        sysValue val;
        // A message without an index leaves the balloon where it was.
        if( msg.valueList.TryGetField( "index", out val ) )
        {
            int index = val.v_int;
            // The balloon takes the held icon's local position within the taker area.
            m_UI.Balloon.SetPosition( m_UI.Taker.GetPosition( index ) );
        }

        long[] ids = appUIUtil.GetCharaId();

        // The four balloon slots take ids[0] to ids[3], with luck set to the slot number plus one.
        // For example, two ids fill slots 0 and 1 with luck 1 and 2 and deactivate slots 2 and 3.
        // SetLuck reactivates a slot that an earlier call deactivated.
        for( int i = 0;i < 4; ++i )
        {
            if( i < ids.Length )
            {
                m_UI.Balloon.SetCharaParamId( i, (int)ids[ i ]);
                m_UI.Balloon.SetLuck( i, i + 1 );
            }
            else
            {
                m_UI.Balloon.Deactivate( i );
            }
        }

        m_UI.Balloon.Open();

        return false;
    }

    private bool OnCloseMaterial(sysEventController.Message msg)
    {
        m_UI.Balloon.Close();

        return false;
    }

    private bool OnDummy(sysEventController.Message msg)
    {
        return false;
    }

    /*
     *
     *  InnerClass
     * 
     */
    private class UIEventQuestDetails
    {
        private UITarget m_Target;
        private UITaker m_Taker;
        private UIBalloon m_Balloon;

        public UIEventQuestDetails( GameObject root )
        {
            m_Target = new UITarget( GameObjectUtil.FindChildAll( root, "LeftSide", true ) );
            m_Taker = new UITaker( GameObjectUtil.FindChildAll( root, "RightSide", true ) );
            m_Balloon = new UIBalloon( GameObjectUtil.FindChildAll( root, "Information", true ) );
        }

        public UITarget Target {  get { return m_Target; } }
        public UITaker Taker { get { return m_Taker; } }
        public UIBalloon Balloon { get { return m_Balloon; } }
        
        public void Update()
        {
            if( m_Target != null ) m_Target.Update();
            if( m_Taker != null ) m_Taker.Update();
            if( m_Balloon != null ) m_Balloon.Update();
        }

        public void Release()
        {
            if( m_Target != null )
            {
                m_Target.Release();
                m_Target = null;
            }

            if( m_Taker != null )
            {
                m_Taker.Release();
                m_Taker = null;
            }

            if( m_Balloon != null )
            {
                m_Balloon.Release();
                m_Balloon = null;
            }
        }

        public void Setup()
        {
            // SetName ignores an empty name, so the taker keeps its prefab text if the target has
            // no name label.
            m_Taker.SetName( m_Target.GetName() );

            // IsValid is false when no taker icon received character data, and the right side is
            // then hidden.
            if( !m_Taker.IsValid )
            {
                NonEvolve();
            }
        }

        private void NonEvolve()
        {
            m_Taker.Disactivate();
            // Repositioning the parent grid without the hidden taker and moving it to its local
            // origin lays out what remains.
            UIGrid grid = m_Taker.RootObject.GetComponentInParent<UIGrid>();
            if( grid != null )
            {
                grid.Reposition();

                grid.transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// A missing target or taker counts as ready, so the load state can still go on.
        /// </summary>
        public bool IsIconsSetuped()
        {
            if( m_Target != null )
            {
                if( !m_Target.IsIconSetuped() )
                {
                    return false;
                }
            }

            if( m_Taker != null )
            {
                if( !m_Taker.IsIconsSetuped() )
                {
                    return false;
                }
            }

            return true;
        }

    }

    private class UITarget
    {
        private appUICharaIcon m_Icon;
        private UILabel m_Name;

        public UITarget( GameObject root )
        {
            if( root != null )
            {
                // The left side uses a battle-style icon, while the taker slots use list icons.
                m_Icon = new appUICharaBattleIcon( GameObjectUtil.FindChildAll( root, "Icon", true ) );
                if( m_Icon != null )
                {
                    m_Icon.SetIconObjects( "Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty );
                }

                m_Name = GameObjectUtil.FindChildComponentAll<UILabel>( root, "Name", true );
            }
        }
        
        public void Update()
        {
            if( m_Icon != null ) m_Icon.Update();
        }

        public void Release()
        {
            if( m_Icon != null )
            {
                m_Icon.Release();
                m_Icon = null;
            }
        }

        public void SetParamId( int id )
        {
            if( m_Icon != null )
            {
                appCharaParam.Data data = appCharaParam.GetData( id );
                if( data == null )
                {
                    // An unknown id leaves both the icon and the name label unchanged.
                    return;
                }

                m_Icon.SetCharaParamId( data, true );

                if( m_Name != null )
                {
                    m_Name.text = data.GetName();
                }
            }
        }

        /// <summary>
        /// After a successful SetParamId this is the character's name. Otherwise it is whatever
        /// text the label already had.
        /// </summary>
        public string GetName()
        {
            if( m_Name != null )
            {
                return m_Name.text;
            }

            return string.Empty;
        }

        public bool IsIconSetuped()
        {
            if( m_Icon != null )
            {
                return m_Icon.isSetuped;
            }

            // With no icon, the target counts as set up.
            return true;
        }

    }

    private class UITaker
    {
        private GameObject m_Root;
        private appUICharaIcon[] m_Icons;
        private UILabel m_Name;

        /// <summary>
        /// This only ever becomes true, once any SetParamId call gives an icon non-empty data.
        /// Setup reads it to decide whether to hide the right side.
        /// </summary>
        private bool m_IsValid;

        public UITaker( GameObject root )
        {
            if( root != null )
            {
                m_Root = root;

                var list = new System.Collections.Generic.List<appUICharaIcon>();

                int pos = 1;
                GameObject obj = GameObjectUtil.FindChildAll( root, "Icon" + pos.ToString( "00" ), true);
                // The scan stops at the first missing IconNN, so the array follows the cloned
                // slots in order.
                while(obj != null)
                {
                    appUICharaIcon icon = new appUICharaListIcon( obj );
                    if( icon != null )
                    {
                        icon.SetMainSprite( "Chara" );
                        icon.SetBackSprite( "UnitIconBG" );
                        icon.SetFrameSprite( "Frame" );
                        icon.SetAttrSprite( "Attribute" );
                        icon.SetWeaponSprite( "Weapon" );

                        list.Add( icon );
                    }

                    obj = GameObjectUtil.FindChildAll( root, "Icon" + (++pos).ToString( "00" ), true);
                }
                m_Icons = list.ToArray();

                m_Name = GameObjectUtil.FindChildComponentAll<UILabel>( root, "Name", true );
            }
        }

        public GameObject RootObject {  get { return m_Root; } }
        public bool IsValid {  get { return m_IsValid; } }
        
        public void Update()
        {
            if( m_Icons != null && 0 < m_Icons.Length  )
            {
                foreach( var icon in m_Icons )
                {
                    icon.Update();
                }
            }
        }

        public void Release()
        {
            if( m_Icons != null && 0 < m_Icons.Length )
            {
                foreach( var icon in m_Icons )
                {
                    icon.Release();
                }
                m_Icons = null;
            }
        }

        public void Disactivate()
        {
            if( m_Root != null )
            {
                m_Root.SetActive( false );
            }
        }

        public void SetParamId( int index, int id )
        {
            // Out-of-range indices are ignored. This covers ids beyond the number of cloned slots.
            if( 0 <= index && index < m_Icons.Length )
            {
                appCharaParam.Data data = appCharaParam.GetData( id );

                m_Icons[ index ].SetCharaParamId( data, true );

                // A missing character leaves the icon empty, which does not mark the taker as
                // valid.
                if( !m_Icons[ index ].IsDataEmpty )
                {
                    m_IsValid = true;
                }
            }
        }

        public void SetName( string name )
        {
            if( m_Name != null && !string.IsNullOrEmpty( name ) )
            {
                m_Name.text = name;
            }
        }

        public Vector3 GetPosition(int index)
        {
            if(0 <= index && index < m_Icons.Length)
            {
                GameObject obj = m_Icons[ index ].RootObject;
                return obj != null ? obj.transform.localPosition : Vector3.zero;
            }

            // Vector3.zero is returned for an out-of-range index or a missing icon object.
            return Vector3.zero;
        }

        public bool IsIconsSetuped()
        {
            for( int i = 0;i < m_Icons.Length;++i)
            {
                if( !m_Icons[ i ].isSetuped )
                {
                    return false;
                }
            }
            return true;
        }
    }

    private class UIBalloon
    {
        /// <summary>
        /// Ids of the balloon's tween groups for opening and closing.
        /// </summary>
        private const int TWEEN_OPEN  = 10;
        private const int TWEEN_CLOSE = 11;

        private GameObject m_Root;

        private appUICharaDataIcon[] m_Icons;

        private NGUITweenList m_Tweens;
        
        public UIBalloon( GameObject root )
        {
            m_Root = root;

            var list = new System.Collections.Generic.List<appUICharaDataIcon>();

            int pos = 1;
            GameObject obj = GameObjectUtil.FindChildAll( root, "Material" + pos.ToString( "00" ), true );
            // Slots Material01, Material02 and so on are collected until the first missing number.
            // OnOpenMaterial addresses at most four of them.
            while( obj != null )
            {
                appUICharaDataIcon icon = new appUICharaDataIcon( obj, appUICharaDataIcon.IconType.LIST );
                if( icon != null )
                {
                    appUICharaIcon charaIcon = icon.charaIcon;
                    if( charaIcon != null )
                    {
                        charaIcon.SetIconObjects( "Chara", "UnitIconBG", "Attribute", "Weapon", "LightBG", "Frame", "RainbowBG", string.Empty );
                    }

                    list.Add( icon );
                }

                obj = GameObjectUtil.FindChildAll( root, "Material" + (++pos).ToString( "00" ), true);
            }
            m_Icons = list.ToArray();

            m_Tweens = new NGUITweenList();
            m_Tweens.Initialize( root );

            // Hooking the first close tween makes the balloon hide itself once the close animation
            // finishes.
            SetOnClosed( OnCloseDisactivate ); 

        }

        public void Update()
        {
            if( m_Icons != null && 0 < m_Icons.Length  )
            {
                foreach( var icon in m_Icons )
                {
                    icon.Update();
                }
            }
        }

        public void Release()
        {
            if( m_Icons != null && 0 < m_Icons.Length )
            {
                foreach( var icon in m_Icons )
                {
                    icon.Release();
                }
                m_Icons = null;
            }
        }

        public void SetCharaParamId( int index, int id )
        {
            if( 0 <= index && index < m_Icons.Length )
            {
                m_Icons[ index ].SetCharaParamId( id, true );
            }
        }

        public void SetLuck( int index, int luck )
        {
            if( 0 <= index && index < m_Icons.Length )
            {
                m_Icons[ index ].Activate();
                m_Icons[ index ].SetLuck( luck, 0, 0 );
            }
        }

        public void Deactivate( int index )
        {
            if( 0 <= index && index < m_Icons.Length )
            {
                m_Icons[ index ].Deactivate();
            }
        }

        public void Open()
        {
            if( m_Root != null && m_Tweens != null )
            {
                // The root is activated before the tween plays, because closing and
                // SetActivateForce can leave it inactive.
                m_Root.SetActive( true );

                NGUITweenList.Group group = m_Tweens.GetGroup( TWEEN_OPEN );
                // The open group is played only while it reports IsDisable.
                if( group != null && group.IsDisable() )
                {
                    group.Play( true );
                }
            }
        }

        public void Close()
        {
            if( m_Tweens != null )
            {
                NGUITweenList.Group group = m_Tweens.GetGroup( TWEEN_CLOSE );
                if( group != null && group.IsDisable() )
                {
                    group.Play( true );
                }
            }
        }

        private void SetOnOpened( EventDelegate.Callback method )
        {
            if( m_Tweens != null )
            {
                NGUITweenList.Group group = m_Tweens.GetGroup( TWEEN_OPEN );

                // The callback goes on the first tween of the group only.
                if( group != null && 0 < group.tweens.Length )
                {
                    group.tweens[ 0 ].AddOnFinished( method );
                }
            }
        }

        private void SetOnClosed( EventDelegate.Callback method )
        {
            if( m_Tweens != null )
            {
                NGUITweenList.Group group = m_Tweens.GetGroup( TWEEN_CLOSE );

                if( group != null && 0 < group.tweens.Length )
                {
                    group.tweens[ 0 ].AddOnFinished( method );
                }

            }
        }

        private void OnCloseDisactivate()
        {
            if( m_Root == null ) return;


            if( m_Tweens != null )
            {
                NGUITweenList.Group group = m_Tweens.GetGroup( TWEEN_OPEN );
                if( group != null )
                {
                    // An open tween that is still enabled, such as a new hold during closing,
                    // keeps the balloon visible. If the open group is missing while the tween list
                    // exists, the root is also left as it is.
                    if( group.IsEnable() ) return;

                    m_Root.SetActive( false );
                }
            }
            else
            {
                m_Root.SetActive( false );
            }
        }

        public void SetActivateForce( bool active )
        {
            if( m_Root != null )
            {
                m_Root.SetActive( active );
            }
        }

        public void SetPosition( Vector3 pos )
        {
            if( m_Root != null )
            {
                // OnOpenMaterial sets this to the held taker icon's local position.
                m_Root.transform.localPosition = pos;
            }
        }
    }

}
