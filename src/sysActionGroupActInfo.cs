/*
 * Holds one action definition: its string key, numeric type, animation, attack parameter and
 * collider names, and a parameter object chosen by the type. GetInfo hands these out as an
 * appBossActionWorkInfo, and Export and Import round-trip them through sysJson. Import rebuilds
 * actWorkParam from the factory for the loaded type, and when the factory returns null, Export
 * omits "actParam".
 */
using System.Collections;

[System.Serializable]
public class sysActionGroupActInfo
{
    /// <summary>
    /// The string key, saved as "key". The numeric type lives in actionType and is saved under
    /// "actId".
    /// </summary>
    public string actionId;
    public int actionType;
    public string anmName;
    public string attackParamName;
    public string attackColliderName;
    public appBossActionWorkInfoParam.ParamBase actWorkParam;
    public bool isSync;

    private string[] m_HitColliderNameTbl = null;
    private int m_SelectHitColliderIdx = 0;

    public sysActionGroupActInfo()
    {
        actionId = string.Empty;
        actionType = 0;
        anmName = string.Empty;
        attackParamName = string.Empty;
        attackColliderName = string.Empty;
    }

    public appBossActionWorkInfo GetInfo()
    {
        return new appBossActionWorkInfo()
        {
            anmName = anmName,
            atkParamName = attackParamName,
            atkColliderName = attackColliderName,
            actParam = actWorkParam,
        };
    }

    public sysJson Export()
    {
        sysJson json = new sysJson(sysJson.Type.OBJECT);
        json.AddField("key", actionId);
        json.AddField("isSync", isSync);
        json.AddField("actId", actionType);
        json.AddField("anmName", anmName);
        json.AddField("atkParam", attackParamName);
        json.AddField("atkCol", attackColliderName);
        if (actWorkParam != null)
        {
            json.AddField("actParam", actWorkParam.Export());
        }
        return json;
    }

    public bool Import(IDictionary json)
    {
        if(json == null)
            return false;

        actionId = MiniJSONUtil.GetSafeString(json, "key");
        isSync = MiniJSONUtil.GetSafeBool(json, "isSync");
        actionType = MiniJSONUtil.GetSafeInt(json, "actId");
        anmName = MiniJSONUtil.GetSafeString(json, "anmName");
        attackParamName = MiniJSONUtil.GetSafeString(json , "atkParam");
        attackColliderName = MiniJSONUtil.GetSafeString(json, "atkCol");
        // The parameter object is recreated from the loaded actionType before it is read, so its
        // kind follows the type. "atkPosInfo" is read in preference to "actParam", but Export
        // writes only "actParam", so data loaded from "atkPosInfo" is saved back under "actParam".
        actWorkParam = appBossActionWorkInfoParam.CreateBossActionWorkParam(actionType);
        if (actWorkParam != null)
        {
            if (json.Contains("atkPosInfo"))
            {
                actWorkParam.Import(MiniJSONUtil.GetSafeDictionary(json, "atkPosInfo"));
            }
            else
            {
                actWorkParam.Import(MiniJSONUtil.GetSafeDictionary(json, "actParam"));
            }
        }

        return true;
    }

    public bool Import(sysJson json)
    {
        if (json == null)
            return false;

        actionId = json.GetFieldString("key");
        isSync = json.GetFieldBool("isSync");
        actionType = json.GetFieldInt("actId");
        anmName = json.GetFieldString("anmName");

        attackParamName = json.GetFieldString("atkParam");
        attackColliderName = json.GetFieldString("atkCol");
        // Same rules as the dictionary overload: the object is recreated by type and "atkPosInfo"
        // wins over "actParam".
        actWorkParam = appBossActionWorkInfoParam.CreateBossActionWorkParam(actionType);
        if (actWorkParam != null)
        {
            if (json.HasField("atkPosInfo"))
            {
                actWorkParam.Import(json.GetField("atkPosInfo"));
            }
            else
            {
                actWorkParam.Import(json.GetField("actParam"));
            }
        }

        return true;
    }
}
