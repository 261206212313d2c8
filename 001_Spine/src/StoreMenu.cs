/*
 * Runs a pausable in-game store: it freezes gameplay, builds one scrollable list per tab from the
 * config spreadsheets, and lets one player browse, buy and equip items with input axes, buttons or
 * clicks. A state machine in mStoreState gates input. Start ends in show(), and the slide-in
 * animation's completion moves it to Normal. Buying fades the browse node out and the equip node
 * in, and the state stays Fading until the browse node's fade callback applies mNextStoreState.
 * Each tab's selection lives in mTabs, and labels are refreshed from ItemsManager after each
 * selection or purchase. leave() slides the screen out, then onExit notifies listeners, unpauses
 * sounds and destroys the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoreMenu : MonoBehaviour
{

    public Color _descriptionColor = Color.white;
    public Color _DPSColor = Color.red;
    public Color _ROFColor = Color.green;
    /// <summary>
    /// Durations in seconds for the slide-in and slide-out tweens; the background fade in show()
    /// takes only a quarter of EnterTime (0.5 gives 0.125 s).
    /// </summary>
    public float EnterTime = 0.5f;
    public float LeaveTime = 0.25f;

    /// <summary>
    /// Minimum real-time gap, in seconds, between two axis-driven moves, so a held stick repeats at
    /// most once per interval.
    /// </summary>
    public float MinTimeBetweenSwitches = 0.2f;

    /// <summary>
    /// Passed to iTween as a speed, not a duration, so the arrow's travel time grows with the
    /// distance between slots.
    /// </summary>
    public float SlotArrowMoveSpeed = 8.0f;
    /// <summary>
    /// Added to or subtracted from mArrowAlpha once per Update frame with no delta-time scaling,
    /// then clamped to 0..1; at 4.0 the arrow reaches full or zero alpha in a single frame.
    /// </summary>
    public float ArrowAlphaSpeed = 4.0f;

    /// <summary>
    /// Raised at the start of leave(), before the slide-out animation.
    /// </summary>
    public Action<StoreMenu> OnStoreWillExit;
    /// <summary>
    /// Raised from onExit after the slide-out finishes, just before this object is destroyed.
    /// </summary>
    public Action<StoreMenu> OnStoreExit;

    public AudioClip _storeAppearSound;
    public AudioClip _storeDisappearSound;
    public AudioClip _storeSelectSound;
    public AudioClip _storeBuySound;
    public AudioClip _storeNoMoney;

    public tk2dUIItem _arrowUp;
    public tk2dUIItem _arrowDown;
    public tk2dUIItem _buttonBuy;
    public tk2dUIItem _buttonBack;
    public tk2dUIItem _buttonExit;

    public tk2dUIItem _equipButtonBuy;
    public tk2dUIItem _equipButtonBack;
    public tk2dUIItem _equipButtonExit;
    public tk2dTextMesh _buttonBuyText;

    public tk2dUIItem _equipButtonSlot1;
    public tk2dUIItem _equipButtonSlot2;
    public tk2dTextMesh _equipItemNameText;
    public tk2dTextMesh _equipSuccessText;
    public tk2dTextMesh _equipButtonBuyText;

    public tk2dSprite _itemIcon;
    public tk2dTextMesh _itemDescriptionLabel;
    public NumberLabel _coinsLabel;

    public GameObject _tabsContent;
    public GameObject _tabScrollableAreaPrefab;

    public GameObject _weaponStoreItemPrefab;
    public GameObject _upgradeStoreItemPrefab;
    public GameObject _gearStoreItemPrefab;

    public tk2dSprite _faceIcon;
    public ColorMesh _background;
    public FadeNode _browseNode;
    public FadeNode _equipNode;
    public tk2dSprite _slotSelectionArrow;

    /// <summary>
    /// Selects whose input is read, whose equipment is shown and changed, and which character face
    /// is used.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public int _playerIndex = 0;

    /// <summary>
    /// Starts as Entering so Update ignores input until the enter animation finishes.
    /// </summary>
    private StoreState mStoreState = StoreState.Entering;
    /// <summary>
    /// State to restore when a fade completes or the no-money dialog is dismissed.
    /// </summary>
    private StoreState mNextStoreState;
    /// <summary>
    /// Indexed by the integer value of Tab; filled by addTab in Start.
    /// </summary>
    private TabInfo[] mTabs = null;
    /// <summary>
    /// -1 means no tab is shown yet; switchToTab returns early when the index is unchanged.
    /// </summary>
    private int mSelectedTab = -1;
    /// <summary>
    /// Time.realtimeSinceStartup of the last axis move; real time is used because Time.timeScale is
    /// 0 while the store is open.
    /// </summary>
    private float mLastItemSwitch = 0.0f;

    /// <summary>
    /// Two weapon slots; index 0 and 1 match the slot numbers passed to
    /// ItemsManager.getWeaponIdForSlot and equipWeapon.
    /// </summary>
    private StoreEquipItem[] mSlots = null;
    /// <summary>
    /// -1 means no slot selected, which also stops the arrow tween without moving it.
    /// </summary>
    private int mSelectedSlot = 0;
    /// <summary>
    /// World-space offset from slot 1 to the arrow, captured in Start and added to any slot's
    /// position to place the arrow.
    /// </summary>
    private Vector3 mSlotSelectionArrowOffset;
    /// <summary>
    /// Arrow alpha wanted by the equip screen; onEquipFadingAlpha multiplies it by the node fade
    /// alpha so a hidden arrow stays hidden during a fade.
    /// </summary>
    private float mArrowAlpha = 0.0f;

    enum StoreState
    {
        Entering,
        Normal,
        Equipping,
        Fading,
        Leaving,
        ShowingDialog
    }

    enum Tab
    {
        Weapons,
        Upgrades,
        Gear
    };

    /// <summary>
    /// A value type, so every write goes through mTabs[t] directly; a local copy would not change
    /// the array.
    /// </summary>
    struct TabInfo
    {
        public tk2dUIScrollableArea scrollableArea;
        /// <summary>
        /// Child index in the tab's content container, or -1 before anything is selected.
        /// </summary>
        public int selectedIndex;
    };

    void Start()
    {
        // Freezing scaled time pauses gameplay, which is why every tween here sets ignoretimescale
        // and input throttling uses real time.
        Time.timeScale = 0.0f;
        tk2dUIAudioManager.Instance.PauseAllSounds();

        LogManager.getInstance().onStoreOpened();

        // Init tabs
        mTabs = new TabInfo[Enum.GetValues(typeof(Tab)).Length];

        addTab(Tab.Weapons);
        addTab(Tab.Upgrades);
        addTab(Tab.Gear);

        // Fills in name and price labels for every item in every tab; the loop order has no effect
        // on the result.
        for (int t = mTabs.Length - 1; t >= 0; t--)
        {
            Transform contentContainer = mTabs[t].scrollableArea.contentContainer.transform;
            for (int j = contentContainer.childCount - 1; j >= 0; j--)
            {
                updateItem(t, j);
            }
        }

        // Buttons
        _buttonBuy.OnClick += onBuyPressed;
        _buttonBack.OnClick += onBackPressed;
        _buttonExit.OnClick += onExitPressed;

        _equipButtonBuy.OnClick += onEquipBuyPressed;
        _equipButtonBack.OnClick += onEquipBackPressed;
        _equipButtonExit.OnClick += onExitPressed;

        _equipButtonSlot1.OnClick += onEquipSlot1Pressed;
        _equipButtonSlot2.OnClick += onEquipSlot2Pressed;

        _arrowUp.OnClick += onUpPressed;
        _arrowDown.OnClick += onDownPressed;

        // Start on weapons
        mStoreState = StoreState.Entering;
        // Reset to -1 so switchToTab(0) does not return early and does select the first item.
        mSelectedTab = -1;
        switchToTab(0);

        // Update coins
        BankManager bankManager = BankManager.getInstance();
        _coinsLabel.setPrefix("$");
        _coinsLabel.setValue(bankManager.getAvailableCoins(), true);
        // Removed again in OnDestroy so the bank never calls back into a destroyed store.
        bankManager.onCoinAmountChanged += onCoinAmountChanged;

        // Change face icon
        setFaceIcon();

        // Browsing is visible first; the equip view only appears through startEquipItem's fade.
        _browseNode.setEnabled(true);
        _equipNode.setEnabled(false);
        // Only the browse node's fade completion ends the Fading state, for both directions of the
        // browse/equip switch.
        _browseNode.onFadeDone += onNodeFadeDone;

        _browseNode.onFadingAlpha += onBrowseFadingAlpha;
        _equipNode.onFadingAlpha += onEquipFadingAlpha;

        // Both slot buttons must carry a StoreEquipItem; the two entries drive the slot navigation
        // and the arrow target.
        mSlots = new StoreEquipItem[2];
        mSlots[0] = _equipButtonSlot1.GetComponent<StoreEquipItem>();
        mSlots[1] = _equipButtonSlot2.GetComponent<StoreEquipItem>();

        mSlotSelectionArrowOffset = _slotSelectionArrow.transform.position - _equipButtonSlot1.transform.position;

        show();
    }

    /// <summary>
    /// Keeps the current sprite name up to and including its last underscore and appends the
    /// lowercased character name, so "icon_x" with "Hero" becomes "icon_hero"; with no underscore
    /// the whole name is replaced.
    /// </summary>
    void setFaceIcon()
    {
        PlayerManager.PlayerCharacterType playerCharacter = SpawnManager.getInstance().getPlayerCharacterType(_playerIndex);
        PlayerConfiguration.PlayerDetails playerDetails = PlayerManager.getInstance().getPlayerDetails(playerCharacter);

        string currentSpriteId = _faceIcon.GetCurrentSpriteDef().name;
        _faceIcon.SetSprite(currentSpriteId.Substring(0, currentSpriteId.LastIndexOf('_') + 1) + playerDetails.name.ToLower());
    }

    /// <summary>
    /// Stops the arrow tween and unsubscribes from the bank event before the object goes away.
    /// </summary>
    void OnDestroy()
    {
        iTween.Stop(_slotSelectionArrow.gameObject);

        BankManager.getInstance().onCoinAmountChanged -= onCoinAmountChanged;
    }

    /// <summary>
    /// Activates only the chosen tab's scrollable area and hides the rest. On its first visit a tab
    /// selects item 0; on later visits its earlier selection is kept.
    /// </summary>
    void switchToTab(int tab)
    {
        if (mSelectedTab == tab)
        {
            return;
        }

        for (int t = mTabs.Length - 1; t >= 0; t--)
        {
            if (t == tab)
            {
                mTabs[t].scrollableArea.gameObject.SetActive(true);

                // Set selection if there is no prior selection
                if (mTabs[t].selectedIndex < 0)
                {
                    setSelection(t, 0);
                }
            }
            else
            {
                mTabs[t].scrollableArea.gameObject.SetActive(false);
            }
        }

        mSelectedTab = tab;
        updateItemText();
    }

    /// <summary>
    /// Does nothing when the index is already selected or the tab has no items. Otherwise it plays
    /// the select sound, removes the old highlight, highlights the new child and refreshes the
    /// detail panel.
    /// </summary>
    void setSelection(int tab, int index)
    {
        GameObject contentContainer = mTabs[tab].scrollableArea.contentContainer;
        if (mTabs[tab].selectedIndex == index || contentContainer.transform.childCount <= 0)
        {
            return;
        }

        AudioManager.playOneShot(_storeSelectSound);

        if (mTabs[tab].selectedIndex >= 0)
        {
            StoreItem oldItem = contentContainer.transform.GetChild(mTabs[tab].selectedIndex).GetComponent<StoreItem>();
            oldItem.hideSelection(false);
        }

        GameObject newSelection = contentContainer.transform.GetChild(index).gameObject;
        StoreItem newItem = newSelection.GetComponent<StoreItem>();
        newItem.showSelection(true);
        mTabs[tab].selectedIndex = index;

        updateItemText();
    }

    /// <summary>
    /// Child order equals list order because createTab parents items in the order fillItems
    /// returned them.
    /// </summary>
    StoreItem getStoreItem(int tab, int index)
    {
        GameObject contentContainer = mTabs[tab].scrollableArea.contentContainer;
        GameObject item = contentContainer.transform.GetChild(index).gameObject;
        return item.GetComponent<StoreItem>();
    }

    /// <summary>
    /// Maps a list position to a spreadsheet row through StoreItem.itemIndex; for weapons they
    /// differ when locked rows are skipped, so with row 1 locked, list index 1 gives row 2.
    /// </summary>
    ItemData getItemDataFromListIndex(int tab, int index)
    {
        return getItemDataFromItemIndex(tab, getStoreItem(tab, index).itemIndex);
    }

    /// <summary>
    /// Here index is a spreadsheet row, not a list position; an unknown tab value yields null.
    /// </summary>
    ItemData getItemDataFromItemIndex(int tab, int index)
    {
        ConfigManager configManager = ConfigManager.getInstance();

        switch ((Tab)tab)
        {
            case Tab.Weapons:
                return configManager.WeaponsSpreadSheet.dataArray[index];
            case Tab.Upgrades:
                return configManager.UpgradesSpreadSheet.dataArray[index];
            case Tab.Gear:
                return configManager.GearSpreadSheet.dataArray[index];
            default:
                return null;
        }

    }

    /// <summary>
    /// Requires a selected tab and a selected item; with either at -1 the array access fails.
    /// </summary>
    ItemData getSelectedItemData()
    {
        return getItemDataFromListIndex(mSelectedTab, mTabs[mSelectedTab].selectedIndex);
    }

    /// <summary>
    /// Stores a fresh TabInfo with no selection before createTab fills in its scrollable area. The
    /// size passed is the prefab background's local scale, with z dropped by the Vector2
    /// conversion.
    /// </summary>
    void addTab(Tab tab)
    {
        TabInfo newTab = new TabInfo();
        newTab.selectedIndex = -1;
        mTabs[(int)tab] = newTab;        

        createTab((int)tab, _tabScrollableAreaPrefab.transform.Find("background").transform.localScale);
    }

    /// <summary>
    /// Every tab is instantiated at the same local origin under _tabsContent, so the tabs overlap
    /// and switchToTab keeps only one active.
    /// </summary>
    GameObject createScrollableArea(Vector2 size)
    {
        GameObject newScrollableArea = Instantiate(_tabScrollableAreaPrefab) as GameObject;
        newScrollableArea.transform.parent = _tabsContent.transform;
        newScrollableArea.transform.localPosition = Vector3.zero;

        return newScrollableArea;
    }

    /// <summary>
    /// Stacks the items downward inside the content container. Each item's top position becomes a
    /// scroll stop point, and the content length covers all items plus padding.
    /// </summary>
    void createTab(int tab, Vector2 size)
    {
        GameObject newTab = createScrollableArea(size);
        GameObject background = newTab.transform.Find("background").gameObject;
        tk2dUIScrollableArea scrollableArea = newTab.GetComponent<tk2dUIScrollableArea>();

        mTabs[tab].scrollableArea = scrollableArea;

        GameObject contentContainer = scrollableArea.contentContainer;

        List<StoreItem> items = new List<StoreItem>();
        fillItems(tab, ref items);

        // Position
        Vector3 currentPosition = new Vector3(
            0.0f,
            background.transform.localScale.y * 0.5f - items[0].getHeight() * 0.6f,
            -0.5f
        );

        Vector3 initialPosition = currentPosition;
        float extraItemSpace = 0.0f;

        foreach (StoreItem item in items)
        {
            // For example, with background y scale 10 and items 2 high, the first item sits at y
            // 3.8 with stop point -3.8 and the next at 1.8; the stop points are what
            // advancePosition scrolls to.
            scrollableArea.AddStopPoint(-currentPosition.y);

            item.transform.parent = contentContainer.transform;
            item.transform.localPosition = currentPosition;

            currentPosition.y -= item.getHeight();
            // Keeps the height of the most recently placed item, so after the loop it holds the
            // last item's height.
            extraItemSpace = item.getHeight();
        }
        // Some extra space at the end of the list
        currentPosition.y -= extraItemSpace * 0.4f;
        // Continuing the example with three items, y ends at -2.2, the padding of 0.8 makes it
        // -3.0, and the content length is 6.8.
        scrollableArea.ContentLength = Mathf.Abs(currentPosition.y - initialPosition.y);

        scrollableArea.VisibleAreaLength = size.y;
    }

    void fillItems(int tab, ref List<StoreItem> items)
    {
        switch ((Tab)tab)
        {
            case Tab.Weapons:
                fillWeaponItems(ref items);
                break;

            case Tab.Upgrades:
                fillUpgradeItems(ref items);
                break;

            case Tab.Gear:
                fillGearItems(ref items);
                break;
        }
    }

    /// <summary>
    /// Locked weapons are skipped, so listIndex counts only the shown items while itemIndex keeps
    /// the spreadsheet row.
    /// </summary>
    void fillWeaponItems(ref List<StoreItem> items)
    {
        ItemsManager itemsManager = ItemsManager.getInstance();
        SpreadsheetWeapons spreadSheet = ConfigManager.getInstance().WeaponsSpreadSheet;

        int count = spreadSheet.dataArray.Length;

        int listIndex = 0;
        for (int i = 0; i < count; ++i)
        {
            SpreadsheetWeaponsData data = spreadSheet.dataArray[i];

            if (itemsManager.isWeaponLocked(data))
            {
                continue;
            }

            GameObject weaponGo = (GameObject)Resources.Load("player/weapons/" + data.Prefabname);
            Weapon weapon = weaponGo.GetComponent<Weapon>();

            // Replaces everything before the weapon sprite's first underscore with "store", so
            // "gun_rifle" becomes "store_rifle".
            string weaponSpriteId = "store" + weapon.weaponSprite.Substring(weapon.weaponSprite.IndexOf('_'));

            StoreItem newItem = StoreItem.createItem(_weaponStoreItemPrefab, weaponSpriteId);
            newItem.onItemClick += onStoreItemClick;
            newItem.listIndex = listIndex++;
            newItem.itemIndex = i;
            items.Add(newItem);
        }
    }

    /// <summary>
    /// Every upgrade row is shown, so list position and spreadsheet row are equal.
    /// </summary>
    void fillUpgradeItems(ref List<StoreItem> items)
    {
        SpreadsheetUpgrades spreadSheet = ConfigManager.getInstance().UpgradesSpreadSheet;

        int count = spreadSheet.dataArray.Length;
        for (int i = 0; i < count; ++i)
        {
            StoreItem newItem = StoreItem.createItem(_upgradeStoreItemPrefab, spreadSheet.dataArray[i].Spritename);
            newItem.onItemClick += onStoreItemClick;

            newItem.itemIndex = i;
            newItem.listIndex = i;
            items.Add(newItem);
        }
    }

    /// <summary>
    /// Like upgrades, every gear row is shown and both indices are equal.
    /// </summary>
    void fillGearItems(ref List<StoreItem> items)
    {
        SpreadsheetGear spreadSheet = ConfigManager.getInstance().GearSpreadSheet;

        int count = spreadSheet.dataArray.Length;
        for (int i = 0; i < count; ++i)
        {
            StoreItem newItem = StoreItem.createItem(_gearStoreItemPrefab, spreadSheet.dataArray[i].Spritename);
            newItem.onItemClick += onStoreItemClick;

            newItem.itemIndex = i;
            newItem.listIndex = i;
            items.Add(newItem);
        }
    }

    /// <summary>
    /// The price label shows "equipped" or "owned" text for bought items and otherwise "$" plus the
    /// cost with digit dividers; the name comes from the item id plus "_name".
    /// </summary>
    void updateItem(int tab, int index)
    {
        StoreItem item = getStoreItem(tab, index);
        ItemsManager itemsManager = ItemsManager.getInstance();
        LanguageManager lm = LanguageManager.getInstance();

        ItemData itemData = getItemDataFromItemIndex(tab, item.itemIndex);
        string priceText = string.Empty;
        if (itemsManager.isItemBought(itemData))
        {
            if (itemsManager.isItemEquiped(itemData, _playerIndex))
            {
                priceText = lm.getText("equipped");
            }
            else
            {
                priceText = lm.getText("owned");
            }
        }
        else
        {
            priceText = "$" + Utils.AddDividers(itemData.Cost.ToString());
        }

        item._nameLabel.text = lm.getText(itemData.Itemid + "_name");
        item._priceLabel.text = priceText;
    }

    /// <summary>
    /// Only Normal and Equipping poll controller input; the click handlers and leave() check the
    /// state on their own.
    /// </summary>
    void Update()
    {
        switch (mStoreState)
        {
            case StoreState.Entering:
                // Nothing to update
                break;
            case StoreState.Normal:
                updateNormal();
                break;
            case StoreState.Equipping:
                updateEquipping();
                break;
            case StoreState.Fading:
                // Nothing to update
                break;
            case StoreState.Leaving:
                // Nothing to update
                break;
            case StoreState.ShowingDialog:
                break;
        }
    }

    /// <summary>
    /// The pending state is applied only while Fading, so a fade ending during Leaving or a dialog
    /// does not override that state.
    /// </summary>
    void onNodeFadeDone()
    {
        if (mStoreState == StoreState.Fading)
        {
            mStoreState = mNextStoreState;
        }
    }

    /// <summary>
    /// Applies the browse fade alpha to the items of the current tab only; the null check skips
    /// children without a StoreItem.
    /// </summary>
    void onBrowseFadingAlpha(float alpha)
    {
        Transform contentContainer = mTabs[mSelectedTab].scrollableArea.contentContainer.transform;
        for (int j = contentContainer.childCount - 1; j >= 0; j--)
        {
            StoreItem storeItem = contentContainer.GetChild(j).GetComponent<StoreItem>();
            if (storeItem != null)
            {
                storeItem.setAlpha(alpha);
            }
        }
    }

    void onEquipFadingAlpha(float alpha)
    {
        foreach (StoreEquipItem slot in mSlots)
        {
            slot.setAlpha(alpha);
        }

        setArrowAlpha(alpha * mArrowAlpha);
    }

    /// <summary>
    /// A positive vertical axis (up) moves to the previous item and a negative one to the next; the
    /// move is throttled by MinTimeBetweenSwitches in real time.
    /// </summary>
    void updateNormal()
    {
        if (mSelectedTab < 0)
        {
            return;
        }

        InputManager inputManager = InputManager.getInstance();

        // Up/Down
        float moveVertical = inputManager.getAxisRaw(_playerIndex, AxisType.Move_Vertical);
        if (Time.realtimeSinceStartup - mLastItemSwitch > MinTimeBetweenSwitches && 
            !Utils.approximately(moveVertical, 0.0f, 0.00001f))
        {
            mLastItemSwitch = Time.realtimeSinceStartup;
            if (moveVertical > 0.0f)
            {
                advancePosition(-1);
            }
            else if (moveVertical < 0.0f)
            {
                advancePosition(1);
            }
        }

        // Buy is accepted only while the buy button is shown, because updateItemText hides it for
        // items already bought and equipped.
        if (inputManager.getButtonDown(_playerIndex, ButtonType.StoreBuy) &&
            _buttonBuy.gameObject.activeInHierarchy)
        {
            onBuyPressed();
        }

        if (inputManager.getButtonDown(_playerIndex, ButtonType.StoreBack))
        {
            onBackPressed();
        }

        if (inputManager.getButtonDown(_playerIndex, ButtonType.StoreExit))
        {
            onExitPressed();
        }
    }

    /// <summary>
    /// Slot navigation with the horizontal axis works only while the equip buy button is shown,
    /// that is, before the purchase is confirmed. The selection is clamped to slot 0..1.
    /// </summary>
    void updateEquipping()
    {
        InputManager inputManager = InputManager.getInstance();

        // Left/Right
        if (_equipButtonBuy.gameObject.activeSelf)
        {
            float moveHorizontal = inputManager.getAxisRaw(_playerIndex, AxisType.Move_Horizontal);

            if (Time.realtimeSinceStartup - mLastItemSwitch > MinTimeBetweenSwitches &&
                !Utils.approximately(moveHorizontal, 0.0f, 0.00001f))
            {
                mLastItemSwitch = Time.realtimeSinceStartup;
                if (moveHorizontal > 0.0f)
                {
                    setSelectedSlot(Mathf.Min(mSlots.Length - 1, mSelectedSlot + 1));
                }
                else if (moveHorizontal < 0.0f)
                {
                    setSelectedSlot(Mathf.Max(0, mSelectedSlot - 1));
                }
            }
        }

        if (inputManager.getButtonDown(_playerIndex, ButtonType.StoreBuy) &&
            _equipButtonBuy.gameObject.activeInHierarchy)
        {
            onEquipBuyPressed();
        }

        if (inputManager.getButtonDown(_playerIndex, ButtonType.StoreBack))
        {
            onEquipBackPressed();
        }

        if (inputManager.getButtonDown(_playerIndex, ButtonType.StoreExit))
        {
            onExitPressed();
        }

        // The arrow fades in while a slot can still be chosen and fades out once onEquipBuyPressed
        // hides the button.
        if (_equipButtonBuy.gameObject.activeSelf)
        {
            mArrowAlpha = Mathf.Min(1.0f, mArrowAlpha + ArrowAlphaSpeed);
        }
        else
        {
            mArrowAlpha = Mathf.Max(0.0f, mArrowAlpha - ArrowAlphaSpeed);
        }

        setArrowAlpha(mArrowAlpha);
    }

    void setArrowAlpha(float alpha)
    {
        Color c = _slotSelectionArrow.color;
        c.a = alpha;
        _slotSelectionArrow.color = c;
    }

    /// <summary>
    /// Only the Weapons case builds an id, using the same "store" prefix rule as fillWeaponItems;
    /// other tabs return an empty string.
    /// </summary>
    string getItemSpriteId(Tab tab, ItemData item)
    {
        string id = string.Empty;

        switch (tab)
        {
            case Tab.Weapons:
                SpreadsheetWeaponsData weaponData = (SpreadsheetWeaponsData)item;
                GameObject weaponGo = (GameObject)Resources.Load("player/weapons/" + weaponData.Prefabname);
                Weapon weapon = weaponGo.GetComponent<Weapon>();

                id = "store" + weapon.weaponSprite.Substring(weapon.weaponSprite.IndexOf('_'));
                break;
        }

        return id;
    }

    /// <summary>
    /// Refreshes the icon, the colored description and the buy button for the current selection;
    /// with no selection the panel is cleared and the button hidden.
    /// </summary>
    void updateItemText()
    {
        if (mSelectedTab < 0)
        {
            return;
        }

        int selectedIndex = mTabs[mSelectedTab].selectedIndex;

        if (selectedIndex < 0)
        {
            _itemIcon.gameObject.SetActive(false);
            _itemDescriptionLabel.text = string.Empty;
            _buttonBuy.gameObject.SetActive(false);
        }
        else
        {
            ItemsManager itemsManager = ItemsManager.getInstance();
            LanguageManager lm = LanguageManager.getInstance();

            _itemIcon.gameObject.SetActive(true);
            ItemData itemData = getSelectedItemData();

            _itemIcon.SetSprite(getItemSpriteId((Tab)mSelectedTab, itemData));
            _itemDescriptionLabel.text = Utils.convertToTextColor(_descriptionColor) + lm.getText(itemData.Itemid + "_description");

            // Weapons have some information about their performance as well
            SpreadsheetWeaponsData weaponData = itemData as SpreadsheetWeaponsData;
            if (weaponData != null)
            {
                GameObject weaponGo = (GameObject)Resources.Load("player/weapons/" + weaponData.Prefabname);
                Weapon weapon = weaponGo.GetComponent<Weapon>();

                string DPSColorStr = Utils.convertToTextColor(_DPSColor);
                string ROFColorStr = Utils.convertToTextColor(_ROFColor);

                // Weapons get a second line with DPS and rate of fire to two decimals, so 12.5
                // shows as "12.50".
                _itemDescriptionLabel.text += "\n" + 
                                              DPSColorStr + "DPS: " + weapon.getDPS().ToString("0.00") +
                                              "  " +
                                              ROFColorStr + "ROF: " + weapon.getRateOfFire().ToString("0.00");
            }
                        
            // Three outcomes: owned but not equipped shows "store_equip", not owned shows
            // "store_buy", and owned and equipped hides the button.
            bool itemBoughBool = itemsManager.isItemBought(itemData);
            if (itemBoughBool && !itemsManager.isItemEquiped(itemData, _playerIndex))
            {
                _buttonBuy.gameObject.SetActive(true);
                _buttonBuyText.text = lm.getText("store_equip");
            }
            else if (!itemBoughBool)
            {
                _buttonBuy.gameObject.SetActive(true);
                _buttonBuyText.text = lm.getText("store_buy");
            }
            else
            {
                _buttonBuy.gameObject.SetActive(false);                
            }            
        }
    }

    /// <summary>
    /// Returns false and blanks the slot for a null or empty weapon id; otherwise it shows the
    /// weapon's store sprite with a "_green" suffix and returns true. startEquipItem uses the
    /// result to find an empty slot.
    /// </summary>
    bool updateWeaponSlot(StoreEquipItem slot, string weaponId)
    {
        if (weaponId == null || weaponId.Length <= 0)
        {
            slot.setBlank();
            return false;
        }
        else
        {
            SpreadsheetWeaponsData weaponData = ConfigManager.getInstance().getWeaponDataById(weaponId);
            GameObject weaponGo = (GameObject)Resources.Load("player/weapons/" + weaponData.Prefabname);
            Weapon weapon = weaponGo.GetComponent<Weapon>();

            string spriteId = "store" + weapon.weaponSprite.Substring(weapon.weaponSprite.IndexOf('_')) + "_green";
            slot._sprite.SetSprite(spriteId);
            return true;
        }                
    }

    /// <summary>
    /// Redraws both slots from the player's current weapon ids, for example after equipWeapon
    /// changed one.
    /// </summary>
    void updateWeaponSlots()
    {
        ItemsManager itemsManager = ItemsManager.getInstance();

        for (int i = mSlots.Length - 1; i >= 0; --i)
        {
            updateWeaponSlot(mSlots[i], itemsManager.getWeaponIdForSlot(i, _playerIndex));
        }
    }

    void onCoinAmountChanged()
    {
        _coinsLabel.setValue(BankManager.getInstance().getAvailableCoins());
    }

    /// <summary>
    /// Ignored while entering, fading or leaving; in every other state it goes on to buyItem.
    /// </summary>
    void onBuyPressed()
    {
        switch (mStoreState)
        {
            case StoreState.Entering:
            case StoreState.Fading:
            case StoreState.Leaving:
                // Do not do anything
                return;
            default:
                break;
        }

        buyItem();
    }

    /// <summary>
    /// A weapon is always placed into mSelectedSlot. Other items are equipped only when
    /// ItemsManager reports them equipable and not yet equipped; otherwise the method returns
    /// without refreshing or playing a sound.
    /// </summary>
    void equipItem(ItemData item)
    {
        ItemsManager itemsManager = ItemsManager.getInstance();

        // Weapon?
        SpreadsheetWeaponsData weaponData = item as SpreadsheetWeaponsData;
        if (weaponData != null)
        {
            itemsManager.equipWeapon(weaponData, mSelectedSlot, _playerIndex);
            updateWeaponSlots();
        }
        else if (itemsManager.isItemEquipable(item, _playerIndex) && !itemsManager.isItemEquiped(item, _playerIndex))
        {
            itemsManager.equipItem(item, _playerIndex);
        }
        else
        {
            return;
        }

        // Update item (item is now bought and equiped)
        for (int j = mTabs[mSelectedTab].scrollableArea.contentContainer.transform.childCount - 1; j >= 0; j--)
        {
            updateItem(mSelectedTab, j);
        }

        updateItemText();

        AudioManager.playOneShot(_storeBuySound);
    }

    /// <summary>
    /// Only checks that the player can afford the item; coins are spent later in onEquipBuyPressed,
    /// after a slot is chosen. An item that is already bought and equipped does nothing.
    /// </summary>
    void buyItem()
    {
        ItemsManager itemsManager = ItemsManager.getInstance();

        int selectedTab = mSelectedTab;
        int selectedIndex = mTabs[mSelectedTab].selectedIndex;

        ItemData itemData = getItemDataFromListIndex(selectedTab, selectedIndex);

        if (itemsManager.isItemBought(itemData))
        {
            if (!itemsManager.isItemEquiped(itemData, _playerIndex))
            {
                // Equip item
                startEquipItem(itemData);
            }
        }
        else
        {
            BankManager bankManager = BankManager.getInstance();
            long itemCost = itemData.Cost;
            if (bankManager.getAvailableCoins() >= itemCost)
            {
                // Start equip
                startEquipItem(itemData);
            }
            else
            {
                // Play not enough money sound
                AudioManager.playOneShot(_storeNoMoney);

                blinkCoins();

                // Display dialog
                GenericDialog dialog = GenericDialog.createGenericDialog("warning", "store_no_money");
                dialog.onDialogDismissed += onDialogDismissed;
                dialog.setGreenButton("ok");
                dialog.show();

                // Remembers the current state so onDialogDismissed can return to it, while
                // ShowingDialog stops Update from polling input.
                mNextStoreState = mStoreState;
                mStoreState = StoreState.ShowingDialog;
            }
        }
    }

    void onDialogDismissed(GenericDialog dialog)
    {
        mStoreState = mNextStoreState;
    }

    /// <summary>
    /// Resets scale and rotation and stops any running shake first, so repeated shakes start from
    /// the rest pose instead of a mid-shake scale.
    /// </summary>
    void blinkCoins()
    {
        _coinsLabel.transform.localScale = Vector3.one;
        _coinsLabel.transform.localRotation = Quaternion.identity;
        iTween.Stop(_coinsLabel.gameObject);
        iTween.ShakeScale(_coinsLabel.gameObject, iTween.Hash(
                                                "amount", new Vector3(0.4f, 0.4f, 0.0f),
                                                "time", 0.3f,
                                                "ignoretimescale", true,
                                                "oncompletetarget", gameObject,
                                                "oncomplete", "onBlinkComplete"));
    }

    void onBlinkComplete()
    {
        _coinsLabel.transform.localScale = Vector3.one;
        _coinsLabel.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Switches to the equip view by fading the nodes, fills both slot images, sets the button text
    /// for buy or equip, and preselects a slot.
    /// </summary>
    void startEquipItem(ItemData item)
    {
        mStoreState = StoreState.Fading;
        mNextStoreState = StoreState.Equipping;

        _browseNode.fadeOut();
        _equipNode.fadeIn();

        ItemsManager itemsManager = ItemsManager.getInstance();
        LanguageManager lm = LanguageManager.getInstance();

        int nextSelection = 0;
        // The loop runs from the last slot down, so the lowest-indexed empty slot wins; if both
        // are filled, slot 0 is chosen. With slot 0 filled and slot 1 empty, nextSelection becomes
        // 1.
        for (int i = mSlots.Length - 1; i >= 0; --i)
        {
            string weaponId = itemsManager.getWeaponIdForSlot(i, _playerIndex);
            if (!updateWeaponSlot(mSlots[i], weaponId))
            {
                nextSelection = i;
            }
        }

        bool isItemBought = itemsManager.isItemBought(item);
        _equipButtonBuyText.text = isItemBought ? lm.getText("store_equip") :
                                                  lm.getText("store_buy");

        _equipItemNameText.text = lm.getText(item.Itemid + "_name");

        // Buy button and success text
        _equipButtonBuy.gameObject.SetActive(true);
        _equipSuccessText.gameObject.SetActive(false);
        mArrowAlpha = 1.0f;

        // Setting -1 first keeps setSelectedSlot from returning early when nextSelection equals
        // the previous slot.
        mSelectedSlot = -1;
        setSelectedSlot(nextSelection, true);
    }

    /// <summary>
    /// Highlights one slot and unhighlights the others; any running arrow tween is stopped before a
    /// new one starts so two tweens never fight. A slot of -1 clears every highlight and leaves the
    /// arrow where it is.
    /// </summary>
    void setSelectedSlot(int slot, bool immediate=false)
    {
        if (mSelectedSlot == slot)
        {
            return;
        }

        mSelectedSlot = slot;
        for (int i = mSlots.Length - 1; i >= 0; --i)
        {
            if (i == slot)
            {
                mSlots[i].showSelection(immediate);
            }
            else
            {
                mSlots[i].hideSelection(immediate);
            }
        }

        iTween.Stop(_slotSelectionArrow.gameObject);

        if (slot >= 0)
        {
            // Animate
            iTween.MoveTo(_slotSelectionArrow.gameObject, iTween.Hash(  "position", mSlots[slot].transform.position + mSlotSelectionArrowOffset,
                                                                        "speed", SlotArrowMoveSpeed,
                                                                        "easetype", iTween.EaseType.easeInOutExpo,
                                                                        "ignoretimescale", true));
            AudioManager.playOneShot(_storeSelectSound);
        }
    }

    void onBackPressed()
    {
        leave();
    }

    void onExitPressed()
    {
        leave();
    }

    /// <summary>
    /// Equips an item that is already bought; otherwise it buys the item only if spendCoins
    /// succeeds, logs the purchase and then equips it.
    /// </summary>
    void onEquipBuyPressed()
    {
        ItemsManager itemsManager = ItemsManager.getInstance();

        int selectedTab = mSelectedTab;
        int selectedIndex = mTabs[mSelectedTab].selectedIndex;

        ItemData itemData = getItemDataFromListIndex(selectedTab, selectedIndex);

        if (itemsManager.isItemBought(itemData))
        {
            equipItem(itemData);            
        }
        else
        {
            BankManager bankManager = BankManager.getInstance();

            if (bankManager.spendCoins(itemData.Cost))
            {
                itemsManager.buyItem(itemData);
                LogManager.getInstance().onWeaponBought(itemData.Itemid);

                equipItem(itemData);
            }
        }

        // Hiding the buy button and clearing the slot selection turns off slot navigation and
        // starts fading the arrow in updateEquipping.
        _equipButtonBuy.gameObject.SetActive(false);
        _equipSuccessText.gameObject.SetActive(true);
        setSelectedSlot(-1);
    }

    void onEquipSlot1Pressed()
    {
        setSelectedSlot(0);
    }

    void onEquipSlot2Pressed()
    {
        setSelectedSlot(1);
    }

    /// <summary>
    /// Fades back to the browse view; the state becomes Normal when the browse node reports its
    /// fade is done.
    /// </summary>
    void onEquipBackPressed()
    {
        mStoreState = StoreState.Fading;
        mNextStoreState = StoreState.Normal;

        _browseNode.fadeIn();
        _equipNode.fadeOut();
    }

    /// <summary>
    /// The new index is clamped to the list, so with 5 items and item 4 selected, moving down stays
    /// at 4 and setSelection does nothing. The area then scrolls to the selected item's stop point.
    /// </summary>
    void advancePosition(int direction)
    {
        int contentCount = mTabs[mSelectedTab].scrollableArea.contentContainer.transform.childCount;              
        setSelection(mSelectedTab, Mathf.Clamp(mTabs[mSelectedTab].selectedIndex + direction, 0, contentCount - 1));
        mTabs[mSelectedTab].scrollableArea.setPosition(mTabs[mSelectedTab].selectedIndex);
    }

    void onUpPressed()
    {
        advancePosition(-1);
    }

    void onDownPressed()
    {
        advancePosition(1);
    }

    /// <summary>
    /// listIndex equals the child index, so a click selects the clicked item directly.
    /// </summary>
    void onStoreItemClick(StoreItem item)
    {
        setSelection(mSelectedTab, item.listIndex);
    }

    /// <summary>
    /// Moves the store one camera width to the left and tweens it back to its original position.
    /// The background fades in at the same time, and onEnterAnimationDone switches the state to
    /// Normal when the move ends.
    /// </summary>
    void show()
    {
        AudioManager.playOneShot(_storeAppearSound);

        iTween.Stop(gameObject);

        float camWidth = tk2dCamera.CameraForLayer(gameObject.layer).ScreenExtents.width;

        Vector3 initialPosition = transform.position;

        transform.position = new Vector3(initialPosition.x - camWidth, initialPosition.y, initialPosition.z);

        // Back animation
        iTween.ValueTo(gameObject, iTween.Hash( "time", EnterTime * 0.25f,
                                                "from", 0.0f,
                                                "to", 1.0f,
                                                "onupdate", "setBackAlpha",
                                                "easetype", iTween.EaseType.easeOutSine,
                                                "ignoretimescale", true));

        iTween.MoveTo(gameObject, iTween.Hash(  "position", initialPosition,
                                                "time", EnterTime,
                                                "easetype", iTween.EaseType.easeOutSine,
                                                "ignoretimescale", true,
                                                "oncomplete", "onEnterAnimationDone"));
    }

    void onEnterAnimationDone()
    {
        mStoreState = StoreState.Normal;
    }

    /// <summary>
    /// Accepted in Normal, Equipping and Fading and ignored while Entering or Leaving. It fades the
    /// background from its current alpha to zero and slides the store one camera width to the
    /// right, then calls onExit.
    /// </summary>
    void leave()
    {
      switch (mStoreState)
      {
        case StoreState.Normal:
        case StoreState.Equipping:
        case StoreState.Fading:
          break;
        case StoreState.Entering:
        case StoreState.Leaving:
          return;
      }

        iTween.Stop(_coinsLabel.gameObject);

        AudioManager.playOneShot(_storeDisappearSound);

        // Setting Leaving first makes later button presses and repeated calls to leave() do
        // nothing.
        mStoreState = StoreState.Leaving;

        if (OnStoreWillExit != null)
        {
            OnStoreWillExit(this);
        }

        float camWidth = tk2dCamera.CameraForLayer(gameObject.layer).ScreenExtents.width;

        iTween.Stop(gameObject);

        // Back animation
        iTween.ValueTo(gameObject, iTween.Hash( "time", LeaveTime,
                                                "from", _background._color.a,
                                                "to", 0.0f,
                                                "onupdate", "setBackAlpha",
                                                "easetype", iTween.EaseType.easeInSine,
                                                "ignoretimescale", true));

        iTween.MoveBy(gameObject, iTween.Hash(  "amount", new Vector3(camWidth, 0.0f, 0.0f),
                                                "time", LeaveTime,
                                                "easetype", iTween.EaseType.easeInSine,
                                                "oncompletetarget", gameObject,
                                                "oncomplete", "onExit",
                                                "ignoretimescale", true));
        
    }

    /// <summary>
    /// Called by name through the iTween onupdate hooks in show() and leave().
    /// </summary>
    void setBackAlpha(float alpha)
    {
        _background.setAlpha(alpha);
    }

    /// <summary>
    /// Runs when the slide-out completes: it logs the close, notifies OnStoreExit listeners,
    /// unpauses UI sounds and destroys the store, which triggers OnDestroy's cleanup.
    /// </summary>
    void onExit()
    {
        LogManager.getInstance().onStoreClosed();

        if (OnStoreExit != null)
        {
            OnStoreExit(this);
        }

        tk2dUIAudioManager.Instance.UnpauseAllSounds();

        Destroy(gameObject);
    }
}
