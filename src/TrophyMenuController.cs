/*
 * Drives the trophy menu state: initialization shows the menu, shutdown starts its slide-out, and
 * onTrophyMenuHidden clears UIManager's reference when that slide ends.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class TrophyMenuController : Controller 
{
    public TrophyMenuController() : base("trophymenu_controller"){}

    public override void initialization(Game game, Hashtable initProps = null)
    {
        base.initialization(game);

        Game.instance.uiManager.showTrophyMenu(this);
    }

    public override void shutdown()
    {
        base.shutdown();
        Game.instance.uiManager.trophymenu.destroy();
    }

    public override bool update(float timeStep)
    {
        return base.update(timeStep);
    }

    //UI Callbacks

    public void onTrophyMenuHidden()
    {
        Game.instance.uiManager.trophymenu = null;
    }
}
