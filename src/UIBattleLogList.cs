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
        list.DetachChildren();

        StaticGameUtility.newBattleLog = false;
        foreach(StaticGameUtility.BattleLogLine line in StaticGameUtility.battleLog.AsEnumerable().Reverse())
        {
            GameObject clone = (GameObject) Instantiate(battlelogRowPrefab);
            UIBattleLogRow row = clone.GetComponent<UIBattleLogRow>();
            row.SetBattleLog(line);
            clone.transform.SetParent(list);
            clone.SetActive(true);
        }

        
        //sets list height
        GridLayoutGroup g = list.GetComponentInChildren<GridLayoutGroup>();

        int children = g.transform.childCount;
        float height = children * g.cellSize.y + (children-1)*g.spacing.y + g.padding.top + g.padding.bottom;
        
        Vector2 offset = g.GetComponent<RectTransform>().offsetMax;
        Vector2 offset2 = g.GetComponent<RectTransform>().offsetMin;
        offset2.y = offset.y - height;
        g.GetComponent<RectTransform>().offsetMin = offset2;
    }

    public void OnHideBattleLogWindow()
    {
        animator.SetBool("showing", false);
    }

    #endregion
}
