/*
 * Builds a trophy room screen that lays out 18 quest cards over three horizontal scroll pages and
 * shows a detail pop-up when a card is tapped. onAdded builds the whole screen, including the
 * pop-up through buildTrophyPopUp, and slides the menu up from below the screen. destroy slides it
 * back down; the tween's completion runs onTrophyMenuHidden, which tells the controller, removes
 * the device back listener and only then calls the base destroy. A card click grays the rest of
 * the UI, fades in a shade, flips child draw order and calls showTrophyPopUp. hideTrophyPopUp
 * reverses each of those steps.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class TrophyMenu : UIComponent
{
    /// <summary>
    /// Set in onAdded by casting the context; it is null if the context is not a
    /// TrophyMenuController, and onTrophyMenuHidden calls into it.
    /// </summary>
    TrophyMenuController _controller;
    /// <summary>
    /// Built once in buildTrophyPopUp and reused for every card; showTrophyPopUp overwrites its
    /// text and image each time.
    /// </summary>
    PopUpFactory.PopUp _trophyPopUp;
    /// <summary>
    /// Created on the first card click under _popupNode, then reactivated on later clicks and
    /// deactivated after each fade-out.
    /// </summary>
    UIComponent _trophyShade;
    /// <summary>
    /// Each shadowed text has a text and a shadow Text, and both are always given the same string.
    /// </summary>
    UIManager.ShadowedText _trophyPopUpTitle;
    UIManager.ShadowedText _trophyPopUpDesc;
    UIManager.ShadowedText _trophyPopUpQuantity;
    Image _background;
    UIComponent _backButton;
    ScrollRect _cardScrollView;
    UIComponent _starTotal;
    UIComponent _trophyRoomTitle;
    /// <summary>
    /// Parent of both the pop-up and the shade; onTrophyCardClick moves it to the last sibling so
    /// both draw above the cards.
    /// </summary>
    UIComponent _popupNode;

    /// <summary>
    /// Filled in loop order page, row, column, which produces dataIndex 0 to 17 in sequence, so the
    /// list index equals each card's dataIndex.
    /// </summary>
    List<UIComponent> _allTrophyCards;

    JsonData _collectibleData;

    string[] _dataIDs;

    /// <summary>
    /// Registered in onAdded at Normal priority and removed in onTrophyMenuHidden.
    /// </summary>
    Utils.AnonFunction _onDeviceBackPressed;
    /// <summary>
    /// Replaced on every showTrophyPopUp call; the close button invokes whichever instance is
    /// current and passes it to itself, so it can unregister itself.
    /// </summary>
    Utils.AnonFunction _hidePopupFromBackButton;

    protected override void Awake()
    {
        base.Awake();

        _collectibleData = Game.instance.assetManager.getJsonData("Data/trophydata.json");

        // Sets the grid slot order. Slot n shows the quest with id _dataIDs[n]. The layout
        // loop reads 3*2*3 = 18 slots, so this array must hold at least 18 ids or the loop goes
        // out of range.
        _dataIDs = new string[]
        {
            "save_first_wuzzit",
            "have_25_stars",
            "complete_botany_lab",
            "trophy_pickup_3",
            "trophy_pickup_2",
            "trophy_pickup_1",
            "complete_invention_room",
            "complete_tech_lab",
            "have_50_stars",
            "trophy_pickup_5",
            "trophy_pickup_4",
            "trophy_pickup_6",
            "have_75_stars",
            "collect_special_item",
            "complete_every_level",
            "trophy_pickup_7",
            "trophy_pickup_8",
            "trophy_pickup_9"
        };
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void onAdded(Controller controllerContext = null)
    {
        base.onAdded();

        _controller = controllerContext as TrophyMenuController;

        // The child path is built from this object's own name, so the GameObject name must match
        // the hierarchy the background lives in.
        _background = getChild(this.gameObject.name + "/background", typeof(Image)) as Image;

        Game.instance.assetManager.setDownloadToImage(_background, "TrophyMenu/WT_BG2.0_trophy.png", new Rect(0f, 0f, 2280f, 1440f), new Vector2(0.5f, 0.5f));
        addAsImmediateChild(_background.GetComponent<UIComponent>());

        float bgHeight = _background.GetComponent<RectTransform>().rect.height;

        // Starts the menu below the screen: y = -(screenHeight / 2) - (bgHeight / 2). With a 1440
        // screen and a 1440 background this is -1440, so the background's top edge sits at the
        // screen's bottom edge; the MoveTo at the end of onAdded slides it up to 0.
        base.gameObject.transform.localPosition = new Vector3(0f, -(Game.instance.uiManager.screenRect.height * 0.5f) - (bgHeight * 0.5f), Game.instance.uiManager.transform.position.z);

        // The 199 x 161 button is anchored at the left-top corner, and its offset (49.75, -40.25)
        // is a quarter of its size.
        _backButton = Game.instance.uiManager.createButton(this.gameObject, "left", "top", string.Empty, new Rect(0f, 0f, 199f, 161f), new Vector2(99.5f, 80.5f), new Vector2(0.5f, 0.5f), new Vector2(49.75f, -40.25f));
        _backButton.gameObject.name = "back_button";
        // The sound always plays, but the state change happens only when no main menu exists.
        _backButton.GetComponent<Button>().onClick.AddListener(() => {

            Game.instance.soundManager.playSound("Sounds/cancel_1.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");

            if(Game.instance.uiManager.mainmenu == null)
            {
                Hashtable properties = new Hashtable();
                properties["anim_transition"] = true;
                Game.instance.changeState(Game.GameState.MainMenu, properties);
            }
        });

        // The device back button follows the same rule as the on-screen button, but it plays no
        // sound.
        _onDeviceBackPressed = ((self) => {

            if(Game.instance.uiManager.mainmenu == null)
            {
                Hashtable properties = new Hashtable();
                properties["anim_transition"] = true;
                Game.instance.changeState(Game.GameState.MainMenu, properties);
            }
        });

        Game.instance.addBackButtonListener(_onDeviceBackPressed, Game.BackButtonPriority.Normal);

        Game.instance.assetManager.setDownloadToButton(_backButton.GetComponent<Button>(), "Common/backbutton.png", new Rect(0f, 0f, 199f, 161f), new Vector2(0.5f, 0.5f));
        addAsImmediateChild(_backButton.GetComponent<UIComponent>());

        // Anchored at the right-top corner, offset inward by a quarter of its 381 x 171 size,
        // which gives (-95.25, -42.75).
        _starTotal = Game.instance.uiManager.createImageFromDownload(this.gameObject, "right", "top", "Common/startotal.png", new Rect(0f, 0f, 381f, 171f), new Vector2(381f * 0.5f, 171f * 0.5f), new Vector2(0.5f, 0.5f), new Vector2(-1f * (381f * 0.5f * 0.5f), -1f * (171f * 0.5f * 0.5f)));
        _starTotal.gameObject.name = "star_total";

        // The star total is computed once while the menu is built and is not refreshed while the
        // menu stays open.
        UIComponent starTotalText = Game.instance.uiManager.createText(_starTotal.gameObject, string.Empty, string.Empty, Utils.getTotalForAllStages("stars").ToString(), Game.instance.uiManager.obelixProFontPrefab, 30, new Vector2(100f, 50f), new Vector2(21f, -2f));
        starTotalText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        starTotalText.GetComponent<Text>().color = new Color(254f/255f, 195f/255f, 11/255f, 1f);
        starTotalText.gameObject.name = "star_text";
        addAsImmediateChild(starTotalText);

        // Centred at the top and shifted down a quarter of its 244 height, which is 61 units.
        _trophyRoomTitle = Game.instance.uiManager.createImageFromDownload(this.gameObject, "center", "top", "TrophyMenu/trophyroom_headertext.png", new Rect(0f, 0f, 845f, 244f), new Vector2(845f * 0.5f, 244f * 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, -1f * (244f * 0.25f)));
        _trophyRoomTitle.gameObject.name = "trophy_room_title";
        addAsImmediateChild(_trophyRoomTitle.GetComponent<UIComponent>());

        _cardScrollView = getChild(this.gameObject.name + "/card_scrollview", typeof(ScrollRect)) as ScrollRect;
        // Makes the scroll viewport exactly one screen wide.
        _cardScrollView.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Game.instance.uiManager.screenRect.width);
        addAsImmediateChild(_cardScrollView.GetComponent<UIComponent>());

        Image scrollviewNode = getChild(this.gameObject.name + "/card_scrollview/scrollview_node", typeof(Image)) as Image;

        // The pager is attached to the scroll content node found above, so it must be created
        // after that node exists.
        UIComponent pagerNode = Game.instance.uiManager.createCustomUI(this.gameObject, "center", "bottom", string.Empty, new Rect(), Vector2.zero, new Vector2(0.5f, 0.5f), new Vector2(-40f, 20f), typeof(ScrollViewPager));
        pagerNode.gameObject.name = "trophy_pager";
        pagerNode.GetComponent<ScrollViewPager>().setupFromScrollView(scrollviewNode.gameObject);

        addAsImmediateChild(pagerNode);

        int numPages = 3;
        int numColumns = 3;
        int numRows = 2;

        int columnGap = 10;
        int rowGap = 20;
        int pageGap = 25;

        // columnGap is added to the width and rowGap to the height. Each cell is 181 x 251.
        int cardWidth = (int)(171f + columnGap);
        int cardHeight = (int)(231f + rowGap);

        // pageWidth = 181 * 3 + 25 = 568, so consecutive pages are 25 units further apart than
        // adjacent cards.
        int pageWidth = (cardWidth * numColumns) + pageGap;

        Vector2 gridStartPos = new Vector2(0f, 120f);
        // scrollStartX = -(568 * 2.5 * 0.5) = -710. Card x is -710 + 181 * column + 568 * page, so
        // page 2, column 2 lands at -710 + 362 + 1136 = 788.
        float scrollStartX = -(pageWidth * (numPages - 0.5f) * 0.5f);

        _allTrophyCards = new List<UIComponent>();

        for(int page = 0; page < numPages; ++page)
        {
            for(int row = 0; row < numRows; ++row)
            {
                for(int column = 0; column < numColumns; ++column)
                {
                    // Example: column 1, row 1, page 2 gives 1 + 3 + 12 = 16. Each horizontal
                    // page takes 6 consecutive ids, its top row first and then its second row.
                    int dataIndex = column + (row * numColumns) + (page * (numColumns * numRows));

                    UIComponent trophyCard = Game.instance.uiManager.createEmptyUIObject(scrollviewNode.gameObject, string.Empty, string.Empty, Vector2.zero, new Vector2(0.5f, 0.5f));
                    // x advances per card and per page, and y steps down one card height for the
                    // second row. Only two rows exist because numRows is 2.
                    trophyCard.transform.localPosition = new Vector3(scrollStartX + (cardWidth * column) + (pageWidth * page),
                                                  (-1f * cardHeight) * row,
                                                  0f);
                    
                    // The lookup uses the same flat index that names the card, so card and data
                    // slot always agree.
                    string dataID = _dataIDs[dataIndex];
                    trophyCard.gameObject.name = "trophycard_" + dataIndex;

                    //Cards part of scrollview
                    updateTrophyCard(trophyCard, dataID);

                    _allTrophyCards.Add(trophyCard);
                }
            }
        }

        // The content width is pageWidth * 4 = 2272, one page width more than the three laid-out
        // pages.
        scrollviewNode.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pageWidth * (numPages + 1));
        scrollviewNode.transform.localPosition = new Vector3(gridStartPos.x, gridStartPos.y);

        //Create in correct draw order, because later effects will move the objects out of canvas draw order
        _popupNode = Game.instance.uiManager.createEmptyUIObject(this.gameObject, string.Empty, string.Empty, Vector2.zero, Vector2.zero);
        _popupNode.name = "popup_node";

        // Must run after _popupNode exists, because the pop-up and later the shade are parented to
        // it.
        buildTrophyPopUp();

        // Slides the menu from its offscreen start to y = 0 over one second.
        iTween.MoveTo(gameObject, iTween.Hash("y", 0f, "easeType", "easeOutQuint", "loopType", "none", "time", 1f, "islocal", true));
    }

    /// <summary>
    /// The actual teardown is deferred: the menu tweens back to the same offscreen y used in
    /// onAdded, and iTween then sends onTrophyMenuHidden to this object.
    /// </summary>
    public override void destroy()
    {
        iTween.MoveTo(gameObject, iTween.Hash("y", -(Game.instance.uiManager.screenRect.height * 0.5f) - (_background.GetComponent<RectTransform>().rect.height * 0.5f), "easeType", "easeOutQuint", "loopType", "none", "time", 1f, "islocal", true, "oncomplete", "onTrophyMenuHidden"));
    }

    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Builds the set of objects that the grayscale pass leaves alone: the pop-up, every
    /// UIComponent under it, and the card scroll view. doGrayScale chooses between applying and
    /// reverting.
    /// </summary>
    void setGrayscaleBelowPopUp(UIComponent popup, bool doGrayScale)
    {
        Dictionary<GameObject, bool> dataIgnoreMap = new Dictionary<GameObject, bool>();

        //Don't want to disable the popup and its components
        dataIgnoreMap.Add(popup.gameObject, true);
        // GetComponentsInChildren includes the pop-up itself, which is already in the map, so the
        // ContainsKey check keeps Dictionary.Add from throwing on that duplicate key.
        UIComponent[] popupChildren = popup.gameObject.GetComponentsInChildren<UIComponent>();

        for(int i = 0; i < popupChildren.Length; ++i)
        {
            if(!dataIgnoreMap.ContainsKey(popupChildren[i].gameObject))
            {
                dataIgnoreMap.Add(popupChildren[i].gameObject, true);
            }
        }

        //Don't want to enable the scrollview
        dataIgnoreMap.Add(_cardScrollView.gameObject, true);

        if(doGrayScale)
        {
            makeGrayScale(true, dataIgnoreMap);

        }
        else
        {
            revertGrayScale(true, dataIgnoreMap);
        }
    }

    /// <summary>
    /// Runs when the destroy tween finishes. The controller clears UIManager's reference first, the
    /// back listener is removed once and nulled, and the base destroy then removes the object.
    /// </summary>
    void onTrophyMenuHidden()
    {
        _controller.onTrophyMenuHidden();
        
        if(_onDeviceBackPressed != null)
        {
            Game.instance.removeBackButtonListener(_onDeviceBackPressed);
            _onDeviceBackPressed = null;
        }

        base.destroy();
    }

    /// <summary>
    /// Builds one card's visuals as children of trophyCard, in this order: background button,
    /// trophy image, then a lock icon if the quest is incomplete, then a name label if the quest
    /// has no description.
    /// </summary>
    void updateTrophyCard(UIComponent trophyCard, string dataID)
    {
        // This assumes every id in _dataIDs resolves to a quest. A missing quest fails on
        // the data lookups below.
        QuestManager.Quest cardQuest = Game.instance.questManager.getQuest(dataID);

        // Shown at half its 342 x 462 source size, which is 171 x 231, the same card size onAdded
        // uses for its grid spacing. The pivot is the top-left corner.
        UIComponent cardBG = Game.instance.uiManager.createButtonFromDownload(trophyCard.gameObject, string.Empty, string.Empty, "TrophyMenu/trophyroom_box.png", new Rect(0f, 0f, 342f, 462f), new Vector2(342f * 0.5f, 462f * 0.5f), new Vector2(0f, 1f), Vector2.zero, null);
        // The delegate captures this card's quest, so each card opens the pop-up for its own
        // quest.
        cardBG.GetComponent<Button>().onClick.AddListener(delegate
            {
                onTrophyCardClick(cardQuest);
            }
        );

        cardBG.gameObject.name = "card_bg";
        trophyCard.addAsImmediateChild(cardBG);

        string imagePath = cardQuest.data["assetPath"].ToString();
        // assetSize must be a two-element array whose entries parse as floats; the card shows the
        // image at half that size, and the pop-up at 0.6.
        Vector2 imageSize = new Vector2(float.Parse(cardQuest.data["assetSize"][0].ToString()), float.Parse(cardQuest.data["assetSize"][1].ToString()));

        UIComponent cardImage = Game.instance.uiManager.createImageFromDownload(trophyCard.gameObject, string.Empty, string.Empty, imagePath, new Rect(0f, 0f, imageSize.x, imageSize.y), new Vector2(imageSize.x * 0.5f, imageSize.y * 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 31f));
        cardImage.gameObject.name = "card_img";
        cardImage.gameObject.AddComponent(typeof(IgnoreMouseClicks));
        trophyCard.addAsImmediateChild(cardImage);

        // An incomplete quest tints both the image and the background to 50% gray and adds a lock
        // icon.
        if(cardQuest.completed == false)
        {
            //Grayscale
            cardImage.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f, 1f);

            //Create lock
            UIComponent lockImage = Game.instance.uiManager.createImageFromDownload(trophyCard.gameObject, string.Empty, string.Empty, "TrophyMenu/trophyroom_lockicon.png", new Rect(0f, 0f, 142f, 179f), new Vector2(142f * 0.5f, 179f * 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero);
            lockImage.gameObject.name = "lock_icon";
            lockImage.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            trophyCard.addAsImmediateChild(lockImage);

            cardBG.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f, 1f);
            // Puts the lock toward the background's upper right: half the background width minus
            // 35.5 (a quarter of 142), and half its height minus 44.75 (a quarter of 179).
            lockImage.transform.localPosition = new Vector3(cardBG.GetComponent<RectTransform>().rect.width * 0.5f - 142f * 0.25f, 
                                                            cardBG.GetComponent<RectTransform>().rect.height * 0.5f - 179f * 0.25f,
                                                            0f);
        }

        string trophyDescription = cardQuest.data["description"].ToString();

        // The name label appears on the card only when the description is empty; showTrophyPopUp
        // likewise blanks the quantity in that case.
        if(trophyDescription == string.Empty)
        {
            //Create quest name text
            string questName = cardQuest.data["name"].ToString();

            UIComponent nameText = Game.instance.uiManager.createText(trophyCard.gameObject, string.Empty, string.Empty, questName, Game.instance.uiManager.obelixProFontPrefab, 18, new Vector2(150f, 40f), new Vector2(0f, -65f));
            nameText.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
            nameText.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
            nameText.GetComponent<Text>().color = new Color(239f/255f, 239f/255f, 206f/255f, 1f);
            nameText.gameObject.name = "quest_name";
            nameText.gameObject.AddComponent(typeof(IgnoreMouseClicks));
            trophyCard.addAsImmediateChild(nameText);
        }
    }

    /// <summary>
    /// Runs for a card button click. The pop-up must be active before setGrayscaleBelowPopUp,
    /// because GetComponentsInChildren skips inactive objects by default and would leave the
    /// pop-up's children out of the ignore map.
    /// </summary>
    void onTrophyCardClick(QuestManager.Quest clickedQuest)
    {
        _trophyPopUp.ui.gameObject.SetActive(true);
        setGrayscaleBelowPopUp(_trophyPopUp.ui, true);

        if(_trophyShade == null)
        {
            _trophyShade = Game.instance.uiManager.createScreenShade(_popupNode.gameObject);
            _trophyShade.gameObject.AddComponent(typeof(iTweenHandler));
        }

        _trophyShade.gameObject.SetActive(true);
        // Alpha is reset to 0 on every click so the shade always fades from clear up to 0.4 over
        // 0.5 seconds.
        _trophyShade.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
        iTween.FadeTo(_trophyShade.gameObject, iTween.Hash("alpha", 0.4f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.5f, "islocal", true));

        //Temporarily invert objects so that popup is top most!
        for(int i = 0; i < _allTrophyCards.Count; ++i)
        {
            // Each card's children and then this menu's children are reversed. hideTrophyPopUp
            // restores them in the same way, so show and hide must stay paired.
            _allTrophyCards[i].reverseMyImmediateChildrenOrder();
        }

        reverseMyImmediateChildrenOrder();
        _popupNode.transform.SetAsLastSibling();

        Game.instance.soundManager.playSound("Sounds/cancel_1.wav", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "click");
        showTrophyPopUp(clickedQuest);
    }

    void buildTrophyPopUp()
    {
        _trophyPopUp = Game.instance.uiManager.popupFactory.createCommonPopUp(260f, "trophy_popup", _popupNode.gameObject, "center", "center", new Vector2(0.5f, 0.5f), Vector2.zero);
        _trophyPopUp.ui.gameObject.AddComponent(typeof(iTweenHandler));

        // The close button shares the back-button path: the current listener unregisters itself,
        // locks the back button and hides the pop-up.
        _trophyPopUp.addCloseButton(delegate
            {
                _hidePopupFromBackButton(_hidePopupFromBackButton);
            }
        );

        // Shown at half of 954 x 946 and named so showTrophyPopUp can find it by path and spin it.
        UIComponent imageStarburst = Game.instance.uiManager.createImageFromDownload(_trophyPopUp.ui.gameObject, string.Empty, string.Empty, "PuzzleUI/results_starburst.png", new Rect(0f, 0f, 954f, 946f), new Vector2(954f * 0.5f, 946f * 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0f));
        imageStarburst.gameObject.AddComponent(typeof(iTweenHandler));
        imageStarburst.gameObject.AddComponent(typeof(IgnoreMouseClicks));
        imageStarburst.gameObject.name = "starburst";

        UIComponent imageDivider = Game.instance.uiManager.createImageFromDownload(_trophyPopUp.ui.gameObject, string.Empty, string.Empty, "Common/base_divider_faded.png", new Rect(0f, 0f, 643f, 8f), new Vector2(643f * 0.5f, 8f * 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 116f));
        imageDivider.gameObject.name = "faded_divider";

        // The placeholder strings are replaced by quest data in showTrophyPopUp.
        _trophyPopUpTitle = Game.instance.uiManager.createShadowedText("trophy_title_text", _trophyPopUp.ui.gameObject, string.Empty, string.Empty, "Trophy Name HERE", Game.instance.uiManager.obelixProFontPrefab, 35, new Vector2(350f, 50f), new Vector2(0f, 163f));
        _trophyPopUpTitle.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _trophyPopUpTitle.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        _trophyPopUpTitle.text.GetComponent<Text>().color = new Color(239f/255f, 239f/255f, 206f/255f, 1f);

        _trophyPopUpTitle.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _trophyPopUpTitle.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;

        _trophyPopUpDesc = Game.instance.uiManager.createShadowedText("trophy_title_desc", _trophyPopUp.ui.gameObject, string.Empty, string.Empty, "Trophy Description HERE", Game.instance.uiManager.obelixProFontPrefab, 20, new Vector2(400f, 50f), new Vector2(0f, -131f));
        _trophyPopUpDesc.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _trophyPopUpDesc.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        _trophyPopUpDesc.text.GetComponent<Text>().color = new Color(239f / 255f, 239f / 255f, 206f / 255f, 1f);

        _trophyPopUpDesc.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _trophyPopUpDesc.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;

        _trophyPopUpQuantity = Game.instance.uiManager.createShadowedText("trophy_title_quantity", _trophyPopUp.ui.gameObject, string.Empty, string.Empty, "X0", Game.instance.uiManager.obelixProFontPrefab, 45, new Vector2(150f, 50f), new Vector2(0f, -193f));
        _trophyPopUpQuantity.text.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _trophyPopUpQuantity.text.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        _trophyPopUpQuantity.text.GetComponent<Text>().color = new Color(239f / 255f, 239f / 255f, 206f / 255f, 1f);

        _trophyPopUpQuantity.shadow.GetComponent<Text>().verticalOverflow = VerticalWrapMode.Overflow;
        _trophyPopUpQuantity.shadow.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;

        //Move up offscreen
        _trophyPopUp.ui.transform.localPosition = new Vector3(0f, Game.instance.uiManager.screenRect.height * 0.5f + _trophyPopUp.height * 0.5f, _trophyPopUp.ui.transform.localPosition.z);

        _trophyPopUp.ui.gameObject.SetActive(false); //Turn off by default
    }

    /// <summary>
    /// Registers the pop-up's back listener, fills the pop-up from the quest's data, replaces the
    /// trophy image and drops the pop-up from above the screen to the centre.
    /// </summary>
    void showTrophyPopUp(QuestManager.Quest quest)
    {
        // This higher-priority listener (the close button runs it too) removes itself when used, so
        // the device back button closes the pop-up once instead of leaving the menu.
        _hidePopupFromBackButton = ((self) =>
        {
            Game.instance.backButtonLocked = true;
            Game.instance.removeBackButtonListener(self);
            hideTrophyPopUp();
        });
        Game.instance.addBackButtonListener(_hidePopupFromBackButton, Game.BackButtonPriority.High);

        // The back button stays locked until the slide-in tween reports completion through
        // moveDoneCallback.
        Game.instance.backButtonLocked = true;

        string imagePath = quest.data["assetPath"].ToString();
        Vector2 imageSize = new Vector2(float.Parse(quest.data["assetSize"][0].ToString()), float.Parse(quest.data["assetSize"][1].ToString()));

        UIComponent starburst = GameObject.Find(_trophyPopUp.ui.absoluteNamePath + "/starburst").GetComponent<UIComponent>();

        // Declared before it is assigned so the lambda can receive itself. Each 10-second linear
        // turn from 1 to 359 degrees ends in onRotateDone, whose callback restarts the same turn,
        // so the starburst keeps spinning.
        Utils.AnonFunction rotateBurst = null;
        rotateBurst = ((self) =>
        {
            starburst.gameObject.transform.localEulerAngles = new Vector3(0f, 0f, 1f);
            starburst.GetComponent<iTweenHandler>().rotateDoneCallback = delegate (GameObject tweenObject)
            {
                self(self);
            };

            iTween.RotateTo(starburst.gameObject, iTween.Hash("rotation", new Vector3(0f, 0f, 359f), "easeType", "linear", "loopType", "none", "islocal", true, "time", 10f, "oncompletetarget", starburst.gameObject, "oncomplete", "onRotateDone"));
        });

        rotateBurst(rotateBurst);

        _trophyPopUpTitle.text.GetComponent<Text>().text = quest.data["name"].ToString();
        _trophyPopUpTitle.shadow.GetComponent<Text>().text = quest.data["name"].ToString();

        string questDescription = quest.data["description"].ToString();
        _trophyPopUpDesc.text.GetComponent<Text>().text = questDescription;
        _trophyPopUpDesc.shadow.GetComponent<Text>().text = questDescription;

        // The quantity reads "X0" when a description exists and stays blank otherwise.
        _trophyPopUpQuantity.text.GetComponent<Text>().text = questDescription == string.Empty ? string.Empty : "X0";
        _trophyPopUpQuantity.shadow.GetComponent<Text>().text = questDescription == string.Empty ? string.Empty : "X0";

        // The previous quest's image is removed first, so only one object named trophy_image
        // exists under the pop-up.
        GameObject oldIcon = GameObject.Find(_trophyPopUp.ui.absoluteNamePath + "/trophy_image");

        if(oldIcon != null)
        {
            GameObject.DestroyImmediate(oldIcon);
        }

        // Shown at 0.6 of the asset size, larger than the 0.5 scale used on the cards.
        UIComponent image = Game.instance.uiManager.createImageFromDownload(_trophyPopUp.ui.gameObject, string.Empty, string.Empty, imagePath, new Rect(0f, 0f, imageSize.x, imageSize.y), new Vector2(imageSize.x * 0.6f, imageSize.y * 0.6f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0f));
        image.gameObject.name = "trophy_image";

        //Move down screen
        _trophyPopUp.ui.transform.localPosition = new Vector3(0f, Game.instance.uiManager.screenRect.height * 0.5f + _trophyPopUp.height * 0.5f,  _trophyPopUp.ui.transform.localPosition.z);

        //Ensure Touch Blocker and close button are on top or else you won't be able to close pop up!
        _trophyPopUp.ui.transform.SetAsLastSibling();
        _trophyPopUp.closeButton.transform.SetAsLastSibling();

        iTweenHandler popUpHandler = _trophyPopUp.ui.gameObject.GetComponent<iTweenHandler>();
        // The pop-up's handler holds one move callback, which showTrophyPopUp and hideTrophyPopUp
        // overwrite in turn.
        popUpHandler.moveDoneCallback = delegate(GameObject tweenObject)
        {
            Game.instance.backButtonLocked = false;
        };
        iTween.MoveTo(_trophyPopUp.ui.gameObject, iTween.Hash("y", 0f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.5f, "islocal", true, "oncompletetarget", popUpHandler.gameObject, "oncomplete", "onMoveDone"));
    }

    /// <summary>
    /// Reverses onTrophyCardClick's steps: reverts grayscale, restores child order, fades the shade
    /// out, then slides the pop-up below the screen.
    /// </summary>
    void hideTrophyPopUp()
    {
        setGrayscaleBelowPopUp(_trophyPopUp.ui, false);

        //Restore objects invert order swap
        for(int i = 0; i < _allTrophyCards.Count; ++i)
        {
            _allTrophyCards[i].restoreImmediateChildrenOrder();
        }
        restoreImmediateChildrenOrder();

        //Hide the popup!
        iTweenHandler shadeHandler = _trophyShade.gameObject.GetComponent<iTweenHandler>();
        shadeHandler.fadeDoneCallback = delegate(GameObject tweenObject)
        {
            // The shade is deactivated only after its fade reaches zero, and onTrophyCardClick
            // turns it back on.
            tweenObject.SetActive(false);
        };
        iTween.FadeTo(_trophyShade.gameObject, iTween.Hash("alpha", 0f, "easeType", "easeOutQuint", "loopType", "none", "time", 0.5f, "islocal", true, "oncompletetarget", _trophyShade.gameObject, "oncomplete", "onFadeDone"));

        iTweenHandler popUpHandler = _trophyPopUp.ui.gameObject.GetComponent<iTweenHandler>();
        popUpHandler.moveDoneCallback = delegate (GameObject tweenObject)
        {
            Game.instance.backButtonLocked = false;
            // The back button is unlocked and the pop-up turned off only once the slide-out
            // finishes.
            _trophyPopUp.ui.gameObject.SetActive(false);
        };

        iTween.MoveTo(_trophyPopUp.ui.gameObject, iTween.Hash("y", -(Game.instance.uiManager.screenRect.height * 0.5f + _trophyPopUp.height * 0.5f), "easeType", "easeOutQuint", "loopType", "none", "time", 0.5f, "islocal", true, "oncompletetarget", popUpHandler.gameObject, "oncomplete", "onMoveDone"));
    }
}
