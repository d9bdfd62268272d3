/*
 * A UIComponent base holding an onHide callback, which OpenEdLoginWidget.hide invokes after
 * destroying itself.
 */
using UnityEngine;

public class PlatformLoginWidget : UIComponent
{
    public Utils.AnonFunction onHide;

    public PlatformLoginWidget()
    {
    }
}
