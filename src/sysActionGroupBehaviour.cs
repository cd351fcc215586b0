/*
 * Component that stores a character's action groups, interrupt groups and action definitions,
 * saves them under an "obj" object next to the base class data, and passes them to a
 * sysActionGroupController. Initiailze hands over array copies of the three tables and the
 * starting group id once, and later calls do nothing until Release clears the flag. Import
 * rebuilds each table only when its list in the data is non-empty, releasing old selectors first.
 * It numbers new groups so that their ids match the 1-based numbering Export uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[AddComponentMenu("Scripts/System/Action/sysActionGroupBehaviour")]
public class sysActionGroupBehaviour : sysJsonBehaviour
{
    public string m_ClassName = string.Empty;

    protected bool m_Initialize = false;
    protected sysActionGroupController m_Controller = null;

    [SerializeField] private List<sysActionGroup> m_ActionGroupTbl = new List<sysActionGroup>();
    [SerializeField] private List<sysActionGroup> m_InterruptActGroupTbl = new List<sysActionGroup>();
    [SerializeField] private List<sysActionGroupActInfo> m_ActionInfoTbl = new List<sysActionGroupActInfo>();

    /// <summary>
    /// Starting group id, loaded from "startGrp" with a default of 0 and passed to the controller
    /// unchanged.
    /// </summary>
    private int m_StartActGrpId = 0;
    private int m_ActionInfoNum = 0;
    private sysActionGroupActInfo m_ActionInfoTmp = null;

    public sysActionGroupController Controller { get { return m_Controller; } }

    public virtual void Initiailze(sysActionGroupController actGrpCtrl)
    {
        if (m_Initialize)
            return;

        m_Controller = actGrpCtrl;

        m_Controller.Initialize(m_ActionGroupTbl.ToArray(), m_InterruptActGroupTbl.ToArray(),
            m_StartActGrpId, m_ActionInfoTbl.ToArray());

        m_Initialize = true;
    }

    /// <summary>
    /// Drops the controller reference, empties both group tables and clears the flag so Initiailze
    /// can run again. m_ActionInfoTbl is left in place.
    /// </summary>
    public virtual void Release()
    {
        if(m_Controller != null)
        {
            m_Controller = null;
        }

        m_InterruptActGroupTbl.Clear();
        m_ActionGroupTbl.Clear();

        m_Initialize = false;
    }

    public override void Clear()
    {
        Release();
    }

    public override string GetClassKey()
    {
        return "ActionGroup";
    }

    public override sysJson Export()
    {
        // Each group is exported with i+1 as its id, the same value sysActionGroup(i) stores as
        // actId, so the uniq ids in the saved entries follow table order.
        sysJson json = base.Export();

        sysJson subJson = new sysJson(sysJson.Type.OBJECT);
        subJson.AddField("startGrp", m_StartActGrpId);

        sysJson actGrpJson = new sysJson(sysJson.Type.ARRAY);
        for (int i = 0; i < m_ActionGroupTbl.Count; ++i)
        {
            actGrpJson.Add(m_ActionGroupTbl[i].Export(i + 1));
        }
        subJson.AddField("actGrps", actGrpJson);

        sysJson subActGrpJson = new sysJson(sysJson.Type.ARRAY);
        for (int i = 0; i < m_InterruptActGroupTbl.Count; ++i)
        {
            subActGrpJson.Add(m_InterruptActGroupTbl[i].Export(i + 1));
        }
        subJson.AddField("intrpts", subActGrpJson);

        sysJson actInfoJson = new sysJson(sysJson.Type.ARRAY);
        for (int i = 0; i < m_ActionInfoTbl.Count; ++i)
        {
            actInfoJson.Add(m_ActionInfoTbl[i].Export());
        }
        subJson.AddField("actInfos", actInfoJson);

        json.AddField("obj", subJson);

        return json;
    }

    public override bool Import(IDictionary json)
    {
        if (!base.Import(json))
            return false;

        // All table data lives in the "obj" sub-object that Export writes.
        IDictionary dict = MiniJSONUtil.GetSafeDictionary(json, "obj");

        m_StartActGrpId = MiniJSONUtil.GetSafeInt(dict, "startGrp", 0);

        if (dict.Contains("actGrps"))
        {
            IList actGrpJson = MiniJSONUtil.GetSafeList(dict, "actGrps");
            if (actGrpJson != null && actGrpJson.Count > 0) 
            {
                // Selectors of the old groups are released before the table is cleared. A missing
                // or empty list keeps the old groups.
                if (m_ActionGroupTbl != null && m_ActionGroupTbl.Count > 0)
                {
                    foreach (sysActionGroup actGrp in m_ActionGroupTbl)
                    {
                        actGrp.ReleaseProbSelect();
                    }
                    m_ActionGroupTbl.Clear();
                }

                for (int i = 0; i < actGrpJson.Count; i++)
                {
                    // Passing the current Count numbers the groups 0, 1, 2, which the constructor
                    // turns into actId 1, 2, 3. Import then overwrites actGroupName with the "key"
                    // field.
                    var info = new sysActionGroup(m_ActionGroupTbl.Count);
                    info.Import(actGrpJson[i] as IDictionary);
                    m_ActionGroupTbl.Add(info);
                }
            }
        }

        if (dict.Contains("intrpts"))
        {
            IList subActGrpsJson = MiniJSONUtil.GetSafeList(dict, "intrpts");
            if (subActGrpsJson != null && subActGrpsJson.Count > 0)
            {
                if (m_InterruptActGroupTbl != null && m_InterruptActGroupTbl.Count > 0)
                {
                    foreach (sysActionGroup actGrp in m_InterruptActGroupTbl)
                    {
                        actGrp.ReleaseProbSelect();
                    }
                    m_InterruptActGroupTbl.Clear();
                }

                for (int i = 0; i < subActGrpsJson.Count; i++)
                {
                    // Interrupt groups are numbered within their own table, so the first interrupt
                    // group also gets actId 1.
                    var info = new sysActionGroup(m_InterruptActGroupTbl.Count);
                    info.Import(subActGrpsJson[i] as IDictionary);
                    m_InterruptActGroupTbl.Add(info);
                }
            }
        }

        if (dict.Contains("actGrps"))
        {
            IList actInfoJson = MiniJSONUtil.GetSafeList(dict, "actInfos");
            if (actInfoJson != null && actInfoJson.Count > 0) 
            {
                if (m_ActionInfoTbl != null && m_ActionInfoTbl.Count > 0)
                {
                    m_ActionInfoTbl.Clear();
                }

                // Records how many definitions were loaded. An empty or missing list keeps the old
                // table and this count.
                m_ActionInfoNum = actInfoJson.Count;
                for (int i = 0; i < m_ActionInfoNum; i++)
                {
                    var info = new sysActionGroupActInfo();
                    info.Import(actInfoJson[i] as IDictionary);
                    m_ActionInfoTbl.Add(info);
                }
            }
        }

        return true;
    }
}
