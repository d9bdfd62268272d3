/*
 * Drives the large 65-tooth gear of a puzzle. build lays out the gear, the casing and, when a
 * casing background is given, a trapped character shown through a render texture. It then places
 * an item, highlight, gold pin and number label at each item's tooth. Small gears call
 * doOneToothRotate to queue one-tooth steps, and update animates the head of the queue. After a
 * step flagged as the last, update converts the gear angle to a tooth, shows it in pointerText and
 * collects any ungrabbed item on that tooth. reset restores pins, flags, angle and character
 * visibility, while the character loops between idle and wave on timers that cleanup detaches.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LargeGear : Gear
{
    /// <summary>
    /// Casing layers added straight under _root rather than _transformRoot, so they do not turn
    /// with the gear; each stays null when build gets no matching path.
    /// </summary>
    protected UIComponent _casingBG;
    protected UIComponent _casingTop;

    /// <summary>
    /// FIFO of pending one-tooth steps; element 0 is the step being animated, and it is removed
    /// only once its animation reaches 100%.
    /// </summary>
    List<QueuedToothRot> _queuedRotations;
    /// <summary>
    /// Duration, elapsed time and start/end z angles of the step at the head of the queue, set by
    /// setupNextRotate and advanced by update.
    /// </summary>
    float _rotationTime;
    float _rotationTick;
    float _rotationBegin;
    float _rotationEnd;

    public UIComponent pointerText;
    public List<GearItem> gearItems;

    /// <summary>
    /// Gold pin marker per tooth number; Dictionary.Add in build throws if two gear items share a
    /// tooth.
    /// </summary>
    Dictionary<int, UIComponent> _goldpins;
    List<ToothLabel> _itemTeethLabels;
    /// <summary>
    /// Callback stored by onItemWasCollected and consumed once by onItemAtCenter.
    /// </summary>
    GameController.onItemDone _onMoveDone;

    private UIComponent _trappedWuzzitUI;
    private Wuzzit.WuzzitInstance _trappedWuzzit;
    /// <summary>
    /// Objects returned by Utils.callFunctionAfterTime for the pending wave and action timers;
    /// clearing their DestroyInvoker callbacks cancels the reaction to that timer.
    /// </summary>
    private GameObject _wuzzitWaveHandler;
    private GameObject _wuzzitActionHandler;

    private class QueuedToothRot
    {
        /// <summary>
        /// Marks the step after which update reads the tooth under the pointer; rotInvoker is
        /// passed on to the item event started there.
        /// </summary>
        public bool isLastTooth;
        public int direction;
        public SmallGear rotInvoker;
        /// <summary>
        /// One tooth of a 65-tooth gear: 360/65 ≈ 5.538 degrees.
        /// </summary>
        public const float rotationDelta = 360f/65f;

        public QueuedToothRot(bool isLastTooth, int direction, SmallGear rotInvoker)
        {
            this.isLastTooth = isLastTooth;
            this.direction = direction;
            this.rotInvoker = rotInvoker;
        }
    }

    private class ToothLabel
    {
        /// <summary>
        /// node rides on the rotating _transformRoot, while label sits under the non-rotating
        /// _root; update copies the node's position into the label every frame so the number
        /// follows the tooth without turning.
        /// </summary>
        public UIComponent node;
        public UIComponent label;
    }

    public LargeGear(GameObject root, UIComponent gearRoot) : base(root, gearRoot)
    {
        // Rotation state starts at zero with an empty queue, so update does nothing until the
        // first doOneToothRotate.
        _queuedRotations = new List<QueuedToothRot>();
        _goldpins = new Dictionary<int, UIComponent>();
        _itemTeethLabels = new List<ToothLabel>();

        _rotationTime = 0;
        _rotationTick = 0;
        _rotationBegin = 0;
        _rotationEnd = 0;
    }

    public UIComponent casingBG { get { return this._casingBG; } }
    public UIComponent casingTop { get { return this._casingTop; } }

    public override void build(Hashtable buildProps)
    {
        base.build(buildProps);

        // Background root goes into _root before _transformRoot and the casing layers, which come
        // after it in this order.
        this._root.addAsImmediateChild(this._backgroundRoot);

        if (buildProps.ContainsKey("gear_bg_path"))
        {
            Vector2 bgSize = (Vector2)buildProps["gear_bg_size"];
            // The gear background is parented to _transformRoot, so it turns with the gear's z
            // rotation.
            this._bg = Game.instance.uiManager.createImageFromDownload(this._transformRoot.gameObject, string.Empty, string.Empty, buildProps["gear_bg_path"] as string,
                new Rect(0, 0, bgSize.x, bgSize.y), new Vector2(bgSize.x * 0.5f, bgSize.y * 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, gameController.onPuzzleAssetLoaded);
            this._bg.name = "bg";
            this._transformRoot.addAsImmediateChild(this._bg);

        }

        this._root.addAsImmediateChild(this._transformRoot);

        if (buildProps.ContainsKey("casing_bg_path"))
        {
            Vector2 casingBGSize = (Vector2)buildProps["casing_bg_size"];
            this._casingBG = Game.instance.uiManager.createImageFromDownload(this._root.gameObject, string.Empty, string.Empty, buildProps["casing_bg_path"] as string,
                new Rect(0, 0, casingBGSize.x, casingBGSize.y), new Vector2(casingBGSize.x * 0.5f, casingBGSize.y * 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, gameController.onPuzzleAssetLoaded);
            this._casingBG.name = "casing_bg";
            this._root.addAsImmediateChild(this._casingBG);


            // The character is created under the wuzzit camera, and the RawImage below shows it by
            // using Game.instance.wuzzit.puzzleRenderTexture as its texture.
            this._trappedWuzzit = Game.instance.wuzzit.createInstance(
                    Utils.Hash(
                        "name", "trapped_wuzzit",
                        "levelID", Int32.Parse(Game.instance.currentLevelID),
                        "stageID", Utils.getStageIndex(Game.instance.currentStageID),
                        "animation_action", "idle",
                        "scale", new Vector3(0.05f, 0.05f, 1),
                        "position", new Vector3(0, -5.93f, 1),
                        "parent", gameController.wuzzitCamera.gameObject
                    )
                );

            this._trappedWuzzitUI = Game.instance.uiManager.createCustomUI(this._root.gameObject, string.Empty, string.Empty, string.Empty,
                    new Rect(), new Vector2(225, 225), new Vector2(0.5f, 0.5f), new Vector2(5, 24), typeof(UnityEngine.UI.RawImage));
            this._trappedWuzzitUI.name = "trapped_wuzzit";
            this._trappedWuzzitUI.GetComponent<UnityEngine.UI.RawImage>().texture = Game.instance.wuzzit.puzzleRenderTexture;
            this._root.addAsImmediateChild(this._trappedWuzzitUI);
        }

        if (buildProps.ContainsKey("casing_top_path"))
        {
            Vector2 casingTopSize = (Vector2)buildProps["casing_top_size"];
            this._casingTop = Game.instance.uiManager.createImageFromDownload(this._root.gameObject, string.Empty, string.Empty, buildProps["casing_top_path"] as string,
                new Rect(0, 0, casingTopSize.x, casingTopSize.y), new Vector2(casingTopSize.x * 0.5f, casingTopSize.y * 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, gameController.onPuzzleAssetLoaded);
            this._casingTop.name = "casing_top";
            this._root.addAsImmediateChild(this._casingTop);
        }

        if (buildProps.ContainsKey("gear_items"))
        {
            this.gearItems = buildProps["gear_items"] as List<GearItem>;

            // Each item is placed by its tooth index: deg = -5.538 × tooth, e.g. tooth 13 gives
            // about -72 degrees, and the (0,1) vector rotated by that gives the direction for all
            // four radii below.
            float rotationDelta = QueuedToothRot.rotationDelta;

            Vector2 initialVector = new Vector2(0f, 1f);

            for (int i = 0; i < this.gearItems.Count; i++)
            {
                GearItem gearItem = this.gearItems[i];

                var deg = rotationDelta * gearItem.tooth * -1;
                var rotVector = Utils.rotateVectorByDegrees(initialVector, deg);
                // Radii along the same direction: item and label at 140, highlight at 170, gold
                // pin at 210; onToothAtPointer relies on the pin and item sharing this direction.
                var vectorForItem = 140f * rotVector;
                var vectorForTeethHighlight = 170f * rotVector;
                var vectorForTeethMarker = 210f * rotVector;
                var vectorForTeethText = 140f * rotVector;

                var teethHighlight = Game.instance.uiManager.createImageFromDownload(this._transformRoot.gameObject, string.Empty, string.Empty, "Puzzle/target_Highlight.png",
                    new Rect(0, 0, 113, 236), new Vector2(56.5f, 118f), new Vector2(0.5f, 0.5f), vectorForTeethHighlight, gameController.onPuzzleAssetLoaded);
                teethHighlight.name = gearItem.id + "_" + gearItem.tooth + "_highlight";
                teethHighlight.transform.Rotate(new Vector3(0.0f, 0.0f, deg));
                this._transformRoot.addAsImmediateChild(teethHighlight);


                // Bonus items are shown at 18% of their image size and others at 50%;
                // onItemWasCollected repeats the same rule for its copy.
                var imgScale = (gearItem.type == "bonus") ? 0.18f : 0.50f;
                gearItem.instance = Game.instance.uiManager.createImageFromDownload(this._transformRoot.gameObject, string.Empty, string.Empty, gearItem.imagePath,
                    new Rect(0, 0, gearItem.imageSize.x, gearItem.imageSize.y), new Vector2(gearItem.imageSize.x * imgScale, gearItem.imageSize.y * imgScale), new Vector2(0.5f, 0.5f), vectorForItem, gameController.onPuzzleAssetLoaded);
                gearItem.instance.name = gearItem.id + "_" + gearItem.tooth;
                gearItem.instance.transform.Rotate(new Vector3(0.0f, 0.0f, deg));
                this._transformRoot.addAsImmediateChild(gearItem.instance);

                var teethMarker = Game.instance.uiManager.createImageFromDownload(this._transformRoot.gameObject, string.Empty, string.Empty, "Puzzle/target_marker1.png",
                    new Rect(0, 0, 57, 57), new Vector2(28.5f, 28.5f), new Vector2(0.5f, 0.5f), vectorForTeethMarker, gameController.onPuzzleAssetLoaded);
                teethMarker.name = gearItem.id + "_" + gearItem.tooth + "_gold_pin";
                teethMarker.transform.Rotate(new Vector3(0.0f, 0.0f, deg));
                // The pin's position here is what reset later restores through
                // initialLocalPosition after onToothAtPointer has moved it.
                this._goldpins.Add(gearItem.tooth, teethMarker);
                this._transformRoot.addAsImmediateChild(teethMarker);

                var toothLabel = new ToothLabel();
                toothLabel.node = Game.instance.uiManager.createEmptyUIObject(this._transformRoot.gameObject, string.Empty, string.Empty, Vector2.zero, vectorForTeethText);
                this._transformRoot.addAsImmediateChild(toothLabel.node);
                // The text is parented to _root, not to the node, so it stays upright; it starts
                // hidden and is shown only while a small gear is held down.
                toothLabel.label = Game.instance.uiManager.createText(this._root.gameObject, string.Empty, string.Empty, gearItem.tooth.ToString(),
                    Game.instance.uiManager.obelixProFontPrefab, 25, new Vector2(60, 40), vectorForTeethText);
                toothLabel.label.GetComponent<UnityEngine.UI.Text>().verticalOverflow = UnityEngine.VerticalWrapMode.Overflow;
                toothLabel.label.GetComponent<UnityEngine.UI.Text>().alignment = UnityEngine.TextAnchor.MiddleCenter;
                toothLabel.label.GetComponent<UnityEngine.UI.Text>().color = new Color(254.0f/255.0f, 195.0f/255.0f, 11.0f/255.0f, 1.0f);
                toothLabel.label.GetComponent<UnityEngine.UI.Text>().enabled = false;
                toothLabel.node.name = "tooth_" + gearItem.tooth + "_node";
                toothLabel.label.name = "tooth_" + gearItem.tooth + "_label";
                this._itemTeethLabels.Add(toothLabel);
                this._root.addAsImmediateChild(toothLabel.label);
            }
        }
        // Starts the idle/wave loop, which reads _trappedWuzzit.anim.timeScale.
        startWuzzitAnimCycle();
    }

    public override void pause()
    {
        base.pause();
    }
    public override void unpause()
    {
        base.unpause();
    }

    public override void cleanup()
    {
        // Clearing the destroy callbacks stops the wave and action timers from calling back into
        // the trapped character after it is destroyed just below.
        if (this._wuzzitWaveHandler != null)
        {
            this._wuzzitWaveHandler.GetComponent<DestroyInvoker>().onDestroyCallback = null;
            this._wuzzitWaveHandler = null;
        }
        if (this._wuzzitActionHandler != null)
        {
            this._wuzzitActionHandler.GetComponent<DestroyInvoker>().onDestroyCallback = null;
            this._wuzzitActionHandler = null;
        }

        if (this._trappedWuzzit != null)
        {
            // DestroyImmediate removes the character object at once instead of at the end of the
            // frame.
            UnityEngine.Object.DestroyImmediate(this._trappedWuzzit.obj);
        }
        this._trappedWuzzit = null;
    }

    public override void update(float delta)
    {
        // While paused, both the rotation animation and the label tracking below are frozen.
        if (this._paused)
        {
            return;
        }
        base.update(delta);

        if (this._queuedRotations.Count > 0)
        {
            // The tick is clamped to the step length so the last frame lands exactly on
            // _rotationEnd; e.g. with 16 ms frames over 36 ms the step reaches 44%, 89%, then
            // 100%.
            this._rotationTick += delta;
            if (this._rotationTick > this._rotationTime)
            {
                this._rotationTick = this._rotationTime;
            }

            float percent = this._rotationTick/this._rotationTime;

            this._transformRoot.transform.localEulerAngles = new Vector3(0.0f, 0.0f, this._rotationBegin + (this._rotationEnd - this._rotationBegin)*percent);

            if (percent >= 1.0f)
            {
                // The finished step is removed before the next is set up, so setupNextRotate reads
                // the following step and starts it from the angle just reached.
                QueuedToothRot finishedRot = this._queuedRotations[0];
                this._queuedRotations.RemoveAt(0);
                if (this._queuedRotations.Count > 0)
                {
                    this.setupNextRotate();
                }
                if (finishedRot.isLastTooth)
                {
                    // Unity returns localEulerAngles.z normalized to 0–360, which
                    // getToothFromRotation maps to 0–64.
                    int newTooth = this.getToothFromRotation(this._transformRoot.transform.localEulerAngles.z);
                    this.pointerText.GetComponent<UnityEngine.UI.Text>().text = newTooth.ToString();
                    this.onToothAtPointer(newTooth, finishedRot.rotInvoker);
                }
            }
        }

        for (int i = 0; i < this._itemTeethLabels.Count; i++)
        {
            // Converts the rotating node's world position into _root's local space so the
            // unrotated label sits over its tooth.
            this._itemTeethLabels[i].label.transform.localPosition = this._root.transform.InverseTransformPoint(this._itemTeethLabels[i].node.transform.position);
        }
    }

    public override void reset()
    {
        base.reset();

        // Items become visible and collectable again, undoing the SetActive(false) and grabbed
        // flag set by onToothAtPointer.
        for (int i = 0; i < this.gearItems.Count; i++)
        {
            this.gearItems[i].instance.gameObject.SetActive(true);
            this.gearItems[i].grabbed = false;
        }

        foreach (KeyValuePair<int, UIComponent> pair in this._goldpins)
        {
            pair.Value.transform.localPosition = pair.Value.initialLocalPosition;
        }

        // Clearing the queue drops any step in progress, so a pending last-tooth check never fires
        // after a reset.
        this._queuedRotations.Clear();
        this._transformRoot.transform.localEulerAngles = Vector3.zero;

        // Restores full opacity after the fade that handleWin applies.
        this._trappedWuzzitUI.GetComponent<UnityEngine.UI.RawImage>().enabled = true;
        this._trappedWuzzitUI.GetComponent<UnityEngine.UI.RawImage>().color = new Color(1, 1, 1, 1);
    }

    public override void handleWin()
    {
        // Fades the trapped character's image to transparent over 2 seconds; reset brings it back.
        iTween.FadeTo(this._trappedWuzzitUI.gameObject, iTween.Hash("alpha", 0.0f, "easeType", "easeOutQuint", "loopType", "none", "time", 2.0f, "islocal", true));
    }

    public void haveTrappedWuzzitDoAction(string action, float time)
    {
        // Detaching both pending timers keeps an earlier wave or action from switching the
        // animation while this action plays.
        if (this._wuzzitWaveHandler != null)
        {
            this._wuzzitWaveHandler.GetComponent<DestroyInvoker>().onDestroyCallback = null;
        }
        if (this._wuzzitActionHandler != null)
        {
            this._wuzzitActionHandler.GetComponent<DestroyInvoker>().onDestroyCallback = null;
        }
        Game.instance.wuzzit.doAction(this._trappedWuzzit, action);

        // After time seconds the character returns to idle and the wave loop restarts from
        // scratch.
        this._wuzzitActionHandler = Utils.callFunctionAfterTime(time, (self) => {
            this._wuzzitActionHandler = null;
            Game.instance.wuzzit.doAction(this._trappedWuzzit, "idle");
            this.startWuzzitAnimCycle();
        });
    }

    public void doOneToothRotate(bool isLastTooth, int direction, SmallGear rotInvoker)
    {
        // Steps run strictly in order; only the first enqueued step starts immediately, and later
        // ones are started by update as each finishes.
        this._queuedRotations.Add(new QueuedToothRot(isLastTooth, direction, rotInvoker));

        if (this._queuedRotations.Count == 1)
        {
            this.setupNextRotate();
        }
    }

    /// <summary>
    /// Converts an angle in degrees to a tooth index of a 65-tooth gear. For example, 11.08° /
    /// 5.538 rounds to tooth 2, -5.54° gives -1, which wraps to 64, and 359.99° rounds to 65,
    /// which wraps to 0.
    /// </summary>
    public int getToothFromRotation(float rotation)
    {
        // The remainder by 360 keeps the sign of the angle, so negative input gives a negative
        // tooth that the next check wraps into 0–64.
        int newTooth = Mathf.RoundToInt((rotation % 360.0f) / QueuedToothRot.rotationDelta) % 65;

        if (newTooth < 0)
        {
            newTooth = 65 + newTooth;
        }

        if (newTooth > -1 && newTooth < 1)
        {
            newTooth = 0;
        }

        return newTooth;
    }

    public void onItemWasCollected(GearItem item, GameController.onItemDone onMoveDone)
    {
        // Shows a copy of the collected item in _root space and moves it from the item's current
        // on-screen spot to the centre of _root while fading it out.
        this._onMoveDone = onMoveDone;
        var imgScale = (item.type == "bonus") ? 0.18f : 0.50f;
        var itemUIImageObject = Game.instance.uiManager.createImageFromDownload(this._root.gameObject, string.Empty, string.Empty, item.imagePath,
            new Rect(0, 0, item.imageSize.x, item.imageSize.y), new Vector2(item.imageSize.x * imgScale, item.imageSize.y * imgScale), new Vector2(0.5f, 0.5f), Vector2.zero);
        itemUIImageObject.transform.localPosition = this._root.transform.InverseTransformPoint(item.instance.transform.position);
        itemUIImageObject.name = item.instance.name + "_copy";

        // Movement of the item section
        Vector2 centerDelta = new Vector2(0, 0) - new Vector2(itemUIImageObject.transform.localPosition.x, itemUIImageObject.transform.localPosition.y);
        Vector2 normalCentDelta = centerDelta.normalized;
        float deltaDist = centerDelta.magnitude;

        Vector2 newCoord = new Vector2(itemUIImageObject.transform.localPosition.x + normalCentDelta.x * deltaDist,
            itemUIImageObject.transform.localPosition.y + normalCentDelta.y * deltaDist);

        iTweenHandler handler = itemUIImageObject.gameObject.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
        // When the move finishes, the copy is destroyed and onMoveDone is called if one was given;
        // the tween's oncomplete message names onMoveDone on the copy, which carries the added
        // iTweenHandler.
        handler.moveDoneCallback = (itemObject) => {
            UnityEngine.Object.Destroy(itemObject);
            if (onMoveDone != null)
            {
                onMoveDone();
            }
        };

        iTween.MoveTo(itemUIImageObject.gameObject, iTween.Hash("x", newCoord.x, "y", newCoord.y, "easeType", "easeOutQuint", "loopType", "none", "time", 1.0f, "islocal", true,
            "oncompletetarget", itemUIImageObject.gameObject, "oncomplete", "onMoveDone"));

        // Opacity of the item section

        iTween.FadeTo(itemUIImageObject.gameObject, iTween.Hash("alpha", 0.0f, "easeType", "easeOutQuint", "loopType", "none", "time", 1.0f, "islocal", true));

    }

    public void onSmallGearHeldDown()
    {
        // While a small gear is held, every item image and the pins of grabbed items are hidden,
        // and the tooth numbers are shown instead; onSmallGearLetGo reverses exactly these
        // changes.
        for (int i = 0; i < this.gearItems.Count; i++)
        {
            this.gearItems[i].instance.GetComponent<UnityEngine.UI.Image>().enabled = false;

            if (this.gearItems[i].grabbed)
            {
                // Only pins of grabbed items are hidden; pins of items not yet collected stay
                // visible.
                this._goldpins[this.gearItems[i].tooth].GetComponent<UnityEngine.UI.Image>().enabled = false;
            }
        }

        for (int j = 0; j < this._itemTeethLabels.Count; j++)
        {
            this._itemTeethLabels[j].label.GetComponent<UnityEngine.UI.Text>().enabled = true;
        }
    }

    public void onSmallGearLetGo()
    {
        for (int i = 0; i < this.gearItems.Count; i++)
        {
            this.gearItems[i].instance.GetComponent<UnityEngine.UI.Image>().enabled = true;
            if (this.gearItems[i].grabbed)
            {
                this._goldpins[this.gearItems[i].tooth].GetComponent<UnityEngine.UI.Image>().enabled = true;
            }
        }

        for (int j = 0; j < this._itemTeethLabels.Count; j++)
        {
            this._itemTeethLabels[j].label.GetComponent<UnityEngine.UI.Text>().enabled = false;
        }
    }

    void onItemAtCenter()
    {
        // Fires the stored callback at most once: it is cleared afterwards, so a second call does
        // nothing.
        if (this._onMoveDone != null)
        {
            this._onMoveDone();
        }
        this._onMoveDone = null;
    }

    void setupNextRotate()
    {
        // Precondition: the queue holds at least one step.
        QueuedToothRot rot = this._queuedRotations[0];
        // Each tooth step takes 36 ms.
        this._rotationTime = 36f/1000f;
        this._rotationTick = 0;

        this._rotationBegin = this._transformRoot.transform.localEulerAngles.z;
        // The end angle may pass 360 or go below 0, e.g. 358 + 5.54 = 363.54; update interpolates
        // it as is and Unity normalizes when the angle is read back.
        this._rotationEnd = this._transformRoot.transform.localEulerAngles.z + QueuedToothRot.rotationDelta * rot.direction;
    }

    void startWuzzitAnimCycle()
    {
        // These values are incorporating wuzzit animation scaling
        this._wuzzitWaveHandler = Utils.callFunctionAfterTime((8f * (1 + (1 - this._trappedWuzzit.anim.timeScale))), (self) => {
            Game.instance.wuzzit.doAction(this._trappedWuzzit, "wave");
            // Each stage stores its timer in _wuzzitWaveHandler, so cleanup and
            // haveTrappedWuzzitDoAction always detach the one currently pending.
            this._wuzzitWaveHandler = Utils.callFunctionAfterTime((2.66f * (1 + (1 - this._trappedWuzzit.anim.timeScale))), (selfTwo) => {
                Game.instance.wuzzit.doAction(this._trappedWuzzit, "idle");
                this.startWuzzitAnimCycle();
            });
        });
    }

    void onToothAtPointer(int tooth, SmallGear rotInvoker)
    {
        for (int i = 0; i < this.gearItems.Count; i++)
        {
            if (this.gearItems[i].tooth == tooth)
            {
                GearItem item = this.gearItems[i];

                // Collection happens only once per item until reset clears grabbed; input is
                // locked before the game controller's item event starts.
                if (!item.grabbed)
                {
                    this.gameController.inputLock = true;
                    item.instance.gameObject.SetActive(false);
                    item.grabbed = true;
                    this.gameController.startItemEvent(item, rotInvoker);

                    UIComponent goldPin = this._goldpins[tooth];
                    // Item and pin lie on the same ray at radii 140 and 210, so pin + (item − pin)
                    // is the item's own local position: the gold pin slides inward onto the spot
                    // the hidden item occupied, over 1 second.
                    Vector2 centerDelta = item.instance.transform.localPosition - goldPin.transform.localPosition;
                    Vector2 normalCentDelta = centerDelta.normalized;
                    float deltaDist = centerDelta.magnitude;

                    Vector2 newCoord = new Vector2(goldPin.transform.localPosition.x + normalCentDelta.x * deltaDist,
                        goldPin.transform.localPosition.y + normalCentDelta.y * deltaDist);

                    iTween.MoveTo(goldPin.gameObject, iTween.Hash("x", newCoord.x, "y", newCoord.y, "easeType", "easeOutQuint", "loopType", "none", "time", 1.0f, "islocal", true));
                }
            }
        }
    }
}
