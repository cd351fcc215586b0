/*
 * Fills a UILabel with text looked up in a message category table by three keys, array, set and
 * field, written together as array@set[field]. SetKey either parses or builds that form and then
 * calls Refresh. Refresh picks the game table or the local table by m_LocalizeType, writes the
 * text and disables the component.
 */
using UnityEngine;

/// <summary>
/// NGUIの Label で 多言語化を行うもの
/// </summary>
[AddComponentMenu("Scripts/System/NGUI/NGUILocalizeLabel")]
[RequireComponent( typeof(UILabel) )]
public class NGUILocalizeLabel : MonoBehaviour
{
    enum Localize_Type
    {
        PARAM_MESSAGE       = 0,
        LOCAL_PARAM_MESSAGE,
    };
    
    [SerializeField]
    Localize_Type       m_LocalizeType;

    [SerializeField]
    appLocalMessageParam.Category   m_Category;

    [SerializeField]
    string              m_Key;

    // 内部で使うもの
    string              m_ArrayKey = string.Empty;
    string              m_SetKey = string.Empty;
    string              m_FieldKey = string.Empty;

    appMessageParam.CategoryTable   m_CategoryTbl;

    UILabel             m_Label;

    /// <summary>
    /// 初期化
    /// </summary>
    void Awake()
    {
        m_Label = GetComponent<UILabel>();

        if ( !string.IsNullOrEmpty( m_Key ) )
        {
            SetKey( m_Key );
        }
    }

    /// <summary>
    /// Frame更新
    /// </summary>
    void Update()
    {
    }
        
    /// <summary>
    /// ラベルに設定した文字列を挿入する
    /// </summary>
    public void Refresh()
    {
        // All three parts must be set; a string key that does not split into exactly two parts on
        // '@' leaves them as they were.
        if ( string.IsNullOrEmpty( m_ArrayKey ) || string.IsNullOrEmpty( m_SetKey ) || string.IsNullOrEmpty( m_FieldKey ) )
        {
            return;
        }
        
        if ( m_Label != null )
        {
            // PARAM_MESSAGE always reads the UI category and ignores m_Category; if neither source
            // is valid, the table from an earlier Refresh, if any, is used again.
            if ( m_LocalizeType == Localize_Type.PARAM_MESSAGE && appMessageParam.isValid )
            {
                // ゲーム
                m_CategoryTbl = appMessageParam.GetCategoryTable( appMessageParam.Category.UI );
            }
            else if ( m_LocalizeType == Localize_Type.LOCAL_PARAM_MESSAGE && appLocalMessageParam.isValid )
            {
                // ローカルから
                m_CategoryTbl = appLocalMessageParam.GetCategoryTable( m_Category );
            }

            if ( m_CategoryTbl != null )
            {
                string text = m_CategoryTbl.GetString( m_ArrayKey , m_SetKey , m_FieldKey );

                if ( !string.IsNullOrEmpty( text ) )
                {
                    if ( m_Label is UILabelExt )
                    {
                        // UILabelExt 対応
                        UILabelExtUtil.SetTagText( m_Label as UILabelExt , text , false );
                    }
                    else
                    {
                        m_Label.text = text;
                    }
                }
            }

            // Runs whenever the label exists, even if no text was found; later SetKey calls still
            // refresh, because Refresh does not check enabled.
            enabled = false;
        }

    }

    public void SetKey( string key )
    {
        m_Key = key;

        string[] wordlist = m_Key.Split( '@' );

        // Only a key containing exactly one '@' is split; the part after it supplies both the set
        // and the bracketed field.
        if ( wordlist.Length == 2 )
        {
            m_ArrayKey = wordlist[0];
            m_SetKey = sysHelper.GetStringRemove( wordlist[1] , "[" );
            m_FieldKey = sysHelper.GetStringPickup( wordlist[1] , '[' , ']' );
        }

        // 更新
        Refresh();
    }

    public void SetKey( string array , string set , string field )
    {
        m_ArrayKey = array;
        m_SetKey = set;
        m_FieldKey = field;

        // Keeps m_Key in the same form the string overload parses, e.g. ("A", "B", "C") gives
        // "A@B[C]".
        m_Key = m_ArrayKey + "@" + m_SetKey + "[" + m_FieldKey + "]";

        // 更新
        Refresh();
    }
}
