/*
 * Collects the child appUIDragObject components that share this group's number and keeps their
 * drag rates in step. Awake gathers matching children once, ordered by descending priorityInGroup,
 * and turns the component off when none match. Each frame, Synchro picks one owner: the first
 * dragging member, or else the first member flagged isSpring. It copies that owner's rate to every
 * other member. The public methods apply a rate, collider state or spring removal to all members,
 * or report dragging, movement and the group's rate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class appUIDragObjectGroup : MonoBehaviour
{
    [SerializeField] private int m_Group;
    [SerializeField] private bool m_IsIncludeInactive;

    private List<appUIDragObject> m_List = new List<appUIDragObject>();

    public appUIDragObjectGroup()
    {
    }

    private void Awake()
    {
        // GetComponentsInChildren also returns a component on this object itself, and
        // m_IsIncludeInactive decides whether inactive children are searched.
        var findList = GetComponentsInChildren<appUIDragObject>(m_IsIncludeInactive);
        if (findList != null && findList.Length > 0)
        {
            //グループチェック.
            findList = Array.FindAll(findList, o => o.group == m_Group);

            if (findList != null && findList.Length > 0)
            {
                // The list is then sorted by priorityInGroup in descending order, so priorities 1,
                // 5, 3 become 5, 3, 1, and Find in Synchro picks the highest priority member when
                // several drag at once.
                m_List.AddRange(findList);

                //占主権.
                m_List.Sort((a, b) => { return b.priorityInGroup.CompareTo(a.priorityInGroup); });
            }
        }

        // With no members the component disables itself so Update stops, but the public methods
        // can still be called and simply loop over an empty list.
        if (m_List.Count <= 0)
        {
            this.enabled = false;
        }
    }

    private void Update()
    {
        this.Synchro();
    }

    /// <summary>
    /// The owner search runs every frame, so ownership can pass from member to member as dragging
    /// starts and stops.
    /// </summary>
    private void Synchro()
    {
        //占主権.
        appUIDragObject uiDragObject_Owner = m_List.Find(o => o.isDragging);

        // A member flagged isSpring takes over only when nobody is dragging; with neither kind
        // present the frame copies nothing.
        if (uiDragObject_Owner == null)
        {
            uiDragObject_Owner = m_List.Find(o => o.isSpring);
            
            if (uiDragObject_Owner == null)
            {
                return;
            }
        }

        float rate = uiDragObject_Owner.GetDragRate();

        for (int i = 0; i < m_List.Count; i++)
        {
            // The owner is skipped so the rate it produced is not written back onto it.
            if (m_List[i] == uiDragObject_Owner) //出たな主権.
            {
                continue;
            }

            m_List[i].SetDragRate(rate);
        }
    }

    //外から関与.
    public void SetDragRate(float rate)
    {
        // Unlike Synchro, this writes to every member with no owner skipped.
        for (int i = 0; i < m_List.Count; i++)
        {
            m_List[i].SetDragRate(rate);
        }
    }

    //外から関与.
    public void SetCollidersEnable(bool isEnable)
    {
        for (int i = 0; i < m_List.Count; i++)
        {
            m_List[i].SetColliderEnable(isEnable);
        }
    }

    //外から関与.自動運動排除.
    public void DisableSpringPanels()
    {
        for (int i = 0; i < m_List.Count; i++)
        {
            m_List[i].DisableSpringPanel();
        }
    }


    /// <summary>
    /// ドラッグ中かどうか.
    /// </summary>
    public bool IsDraggingInGroup()
    {
        return m_List.FindIndex(o => o.isDragging) >= 0;
    }

    /// <summary>
    /// 移動有かどうか.
    /// </summary>
    public bool IsDragMoveInGroup()
    {
        //UIDragObjectを所有しているか.移動処理0で移動しない場合は除外します.
        for (int i = 0; i < m_List.Count; i++)
        {
            // A member without a UIDragObjectExt never counts as moving.
            UIDragObjectExt dragExt = m_List[i].GetDragObjectExt();

            if (dragExt != null && dragExt.isMove)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// ドラッグ率取得.
    /// </summary>
    /// <param name="isOnlyDragging">ドラッグ中の物だけ取得します.ドラッグしていない場合は0でリターンします.</param>
    /// <returns></returns>
    public float GetGroupDragRate(bool isOnlyDragging)
    {
        if (isOnlyDragging)
        {
            appUIDragObject uiDrag = m_List.Find(o => o.isDragging);
            if (uiDrag != null)
            {
                return uiDrag.GetDragRate();
            }

            return 0f;
        }

        // The maximum starts at 0, so an empty group returns 0 and negative rates never win; for
        // rates 0.2 and 0.7 it returns 0.7.
        float rate = 0f;

        for (int i = 0; i < m_List.Count; i++)
        {
            float drageRate = m_List[i].GetDragRate();
            rate = Mathf.Max(rate, drageRate);
        }

        return rate;
    }
}
