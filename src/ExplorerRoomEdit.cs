/*
 * Finishes construction as usual and, when particles are shown, also requests a map refresh.
 */
using UnityEngine;

public class ExplorerRoomEdit : BaseRoomEdit
{
    public override void FinishConstruction(bool showParticles)
    {
        base.FinishConstruction(showParticles);

        if (showParticles)
        {
            Usefull.Request.GetRefreshMap(MapLogic.OnMapRefreshComplete, null);
        }
    }
}
