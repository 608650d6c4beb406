/*
 * Battle log window. Showing it snapshots the background for blur, animates the window in and
 * rebuilds one row per StaticGameUtility.battleLog entry. The grid is then sized to fit those
 * rows.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class UIBattleLogList : GameViewBehaviour, IDisplayBattleLog
{
    public GameObject battlelogRowPrefab;
    public RectTransform list;
    #region IDisplayBattleLog Members

    public void OnBattleLogShow()
    {
        BroadcastToAllGameObjectsWithInterface<ITakeBlurSnapshotHandler>((x, y) => x.OnTakeBlurSnapshot());
        animator.SetBool("showing", true);

        GenerateContent();
    }

    void GenerateContent()
    {
        foreach (Transform row in list)
            Destroy(row.gameObject);
        // Destroy takes effect at the end of the frame, so DetachChildren is what empties the list
        // now. This keeps old rows out of the child count used for the height.
        list.DetachChildren();

        // Opening the log clears the new-entries flag.
        StaticGameUtility.newBattleLog = false;
        // Rows are created in reverse of battleLog order.
        foreach(StaticGameUtility.BattleLogLine line in StaticGameUtility.battleLog.AsEnumerable().Reverse())
        {
            GameObject clone = Instantiate(battlelogRowPrefab);
            UIBattleLogRow row = clone.GetComponent<UIBattleLogRow>();
            row.SetBattleLog(line);
            clone.transform.SetParent(list);
            clone.SetActive(true);
        }

        
        //sets list height
        GridLayoutGroup grid = list.GetComponentInChildren<GridLayoutGroup>();

        int children = grid.transform.childCount;
        // For example, 3 rows with cell height 100, spacing 10 and padding 5 top and bottom give
        // 300 + 20 + 10 = 330.
        float height = children * grid.cellSize.y + (children-1)*grid.spacing.y + grid.padding.top + grid.padding.bottom;
        
        Vector2 offsetMax = grid.GetComponent<RectTransform>().offsetMax;
        Vector2 offsetMin = grid.GetComponent<RectTransform>().offsetMin;
        // Keeps the top edge fixed and moves the bottom edge, so the rect is exactly that tall.
        offsetMin.y = offsetMax.y - height;
        grid.GetComponent<RectTransform>().offsetMin = offsetMin;
    }

    public void OnHideBattleLogWindow()
    {
        animator.SetBool("showing", false);
    }

    #endregion
}
