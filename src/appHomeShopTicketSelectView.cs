/*
 * Runs the ticket exchange screen as a view that loads its panel prefab, builds a button container
 * and an open/close controller in StateLoad_End, then wraps and binds the numbered ticket buttons
 * in Setup. Open and close each start the panel animation and poll the controller until it
 * finishes, then request main or idle. A ticket tap pushes a two-button confirmation window whose
 * left button calls OnBuyTicket. UITicketSelect and UITicket hold the label lookups for each
 * ticket row.
 */
using System.Collections.Generic;
using UnityEngine;

/*
 * チケット交換画面ビュー.
 */
public class appHomeShopTicketSelectView : sysViewBase {

    // 画面タッチイベント.
    private enum TouchEvent:int{
        RETURN,
        BUY_TICKET,
        MAX,
    }

    /*
     * プライベート変数.
     */
    private appUIButtonContainer m_BtnContainer         = null;
    private appUiOpenCloseController m_OpenClose        = null;
    private UITicketSelect m_UI                         = null;

    private readonly string RESOURCE_PATH = "Prefabs/UI/Shop/Panel_ShopTicketSelect.prefab";

    /*
     * コンストラクタ.
     */
    public appHomeShopTicketSelectView(string id)
        : base(id)
    {

    }

    /*
     * 初期化.
     */
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        // タッチイベント作成
        touchEvent.Initialize((int)TouchEvent.MAX);

        // イベント登録
        touchEvent.SetProcess((int)sysEventController.Type.PULL, TouchEvent.RETURN, this.OnTouchReturn);
        // Both events run on PULL, in a table sized to MAX, which is two here.
        touchEvent.SetProcess((int)sysEventController.Type.PULL, TouchEvent.BUY_TICKET, this.OnTicket);
    }

    /*
     * セットアップ.
     */
    private void Setup()
    {
        // Needs m_BtnContainer, so it is called only from StateLoad_End after the container
        // exists.
        this.ObjectSetup();
        this.BindEvent();
    }

    /*
     * オブジェクト作成.
     */
    private void ObjectSetup()
    {
        m_UI = new UITicketSelect(m_BtnContainer.RootObject);

        var tickets = m_UI.GetTickets();
        for(int i = 0; i < tickets.Length; ++i){
            // The possession label of every ticket row starts at 0.
            tickets[i].SetPossess("0");
        }
    }

    /*
     * スイッチイベント.
     */
    private void BindEvent()
    {
        m_BtnContainer.BindButtonToEvent("Btn_Return", TouchEvent.RETURN, "btnBack");

        // チケットボタン全部回してイベントつなげる
        {
            // Buttons are searched as Btn_Ticket01, Btn_Ticket02 and so on, and the loop stops at
            // the first missing number. For example, with 01, 02 and 04 present, only two buttons
            // are bound.
            int idx = 1;
            var o = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainer.RootObject, "Btn_Ticket" + idx.ToString("00"), true);
            while(o != null){
                m_BtnContainer.BindButtonToEvent(o, TouchEvent.BUY_TICKET, "btnNext");
                o = GameObjectUtil.FindChildComponentAll<UIButton>(m_BtnContainer.RootObject, "Btn_Ticket" + (++idx).ToString("00"), true);
            }
        }
    }

    /*
     * 解放.
     */
    public override void Release()
    {
        // UI 解放
        if (m_BtnContainer != null) {
            m_BtnContainer.Release();
            m_BtnContainer = null;
        }

        base.Release();
    }

    /*
     * ステート：LOAD：開始.
     */
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // Keyed by GetId() and read back with the same key in StateLoad_End.
        m_Requests.Add(this.GetId(), appAsset.loader.LoadBuiltin(true, this.RESOURCE_PATH));
    }

    /*
     * ステート：LOAD：終了.
     */
    protected override void StateLoad_End(sysStateMachine state)
    {
        sysAssetLoader.RequestInfo request = m_Requests.Get(this.GetId());
        if (request != null) {
            // ボタン作成
            m_BtnContainer = appUIUtil.SetupButtonContainer(request, this.GetId());

            // 開閉コントローラー作成
            m_OpenClose = new appUiOpenCloseController();
            m_OpenClose.Initialize(m_BtnContainer.RootObject);
            
            // ここで画面初期化
            this.Setup();

            // Hidden until StateOpen_Begin activates it.
            m_BtnContainer.RootObject.SetActive(false);
        }
    }

    /*
     * ステート：OPEN：開始.
     */
    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // UI表示
        m_BtnContainer.RootObject.SetActive(true);
        m_OpenClose.Open();
    }

    /*
     * ステート：OPEN：主処理.
     */
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // ウインドウオープンアニメが終わるまで待機
        if (m_OpenClose.IsOpened) {
            // Main is requested only once the open animation has finished.
            state.RequestState("main");
        }
    }

    /*
     * ステート：OPEN：終了.
     */
    protected override void StateOpen_End(sysStateMachine state)
    {
        m_OpenEnd = true;
    }

    /*
     * ステート：CLOSE：開始.
     */
    protected override void StateClose_Begin(sysStateMachine state)
    {
        m_OpenClose.Close();
    }

    /*
     * ステート：CLOSE：主処理.
     */
    protected override void StateClose_Main(sysStateMachine state)
    {
        // ウインドウクローズアニメが終わるまで待機
        if (m_OpenClose.IsClosed) {
            state.RequestState("idle");
        }
    }

    /*
     * ステート：CLOSE：終了.
     */
    protected override void StateClose_End(sysStateMachine state)
    {
        m_CloseEnd = true;
        // Hidden again, and a later open activates it in StateOpen_Begin.
        m_BtnContainer.RootObject.SetActive(false);
    }

    /*
     * チケット交換を押したとき.
     */
    private bool OnTicket(sysEventController.Message msg)
    {
        appCommonWindowView view = new appCommonWindowView("ticketConfirm", appCommonWindowView.WindowType.DOUBLE, false);
        if (view != null) {
            view.SetTitle("オーブ消費確認");
            view.SetMessage("オーブ１個でクエスト「○○○○○○○○○○」\nx回分のチケットと交換できます\n\n現在所持数：xxxxx\n\nチケットを取得しますか？");
            view.SetButtonLabel("はい", 0);
            view.SetButtonLabel("いいえ", 1);
            // Only the left button gets a callback.
            view.SetOnDoubleLeft(this.OnBuyTicket);

            this.viewController.Push(view.GetId(), view);
        }
        return false;
    }

    private void OnBuyTicket()
    {
        Debug.Log("チケット購入");
    }

    /*
     * チケット表示.
     */
    private class UITicketSelect{

        private UITicket[] m_Tickets = null;

        public UITicketSelect(GameObject root)
        {
            List<UITicket> tickets = new List<UITicket>();

            int idx = 1;
            // Uses the same numbering as BindEvent, but searches for GameObjects instead of
            // UIButton components.
            GameObject o = GameObjectUtil.FindChildAll(root, "Btn_Ticket" + idx.ToString("00"), true);
            while(o != null){
                tickets.Add(new UITicket(o));
                o = GameObjectUtil.FindChildAll(root, "Btn_Ticket" + (++idx).ToString("00"), true);
            }

            m_Tickets = tickets.ToArray();
        }

        /*
         * チケット管理取得.
         */
        public UITicket[] GetTickets()
        {
            return m_Tickets;
        }
    }

    private class UITicket{

        /// <summary>
        /// Each label is null when the row has no child of that name, and the setters then skip it.
        /// </summary>
        private UILabel m_Name     = null;
        private UILabel m_Price    = null;
        private UILabel m_Possess  = null;

        public UITicket(GameObject root)
        {
            m_Name = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Name", true);
            m_Price = GameObjectUtil.FindChildComponentAll<UILabel>(root, "Price", true);
            m_Possess = GameObjectUtil.FindChildComponentAll<UILabel>(root, "ValueLabel", true);
        }

        public void SetName(string value)
        {
            if (m_Name != null) {
                m_Name.text = value;
            }
        }

        public void SetPrice(string value)
        {
            if (m_Price != null) {
                m_Price.text = value;
            }
        }

        public void SetPossess(string value)
        {
            if (m_Possess != null) {
                m_Possess.text = value;
            }
        }
    }
}
