// The start: scene 0, the main game, built as its scene file holds it: the objects the scripts look up,
// the game's components in an order their Awake/Start need, and the inspector values and button targets.
using Global;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds scene 0 entirely from code through Host.Build, addressing objects by slash-separated
    /// paths; the helpers at the bottom reuse a component the object already has, so naming one
    /// path twice yields the same Text, Image or Button.
    /// </summary>
    public static class Scene0
    {
        /// <summary>
        /// The prefixes nest, so CREW expands to "Menu/UI/Bottom/Menu/Layers/Canvas Crew/layer 0/".
        /// Each keeps its trailing slash so a child name can be appended directly, and TrimEnd('/')
        /// is used where the object itself is meant.
        /// </summary>
        const string TOP = "Menu/UI/Top/Canvas/", MENU = "Menu/UI/Bottom/Menu/", LAYERS = MENU + "Layers/", BAR = MENU + "ButtonCanvas/";
        const string CREW = LAYERS + "Canvas Crew/layer 0/", ARTS = LAYERS + "Canvas Artifacts/layer 0/", DECK = LAYERS + "Canvas Deck/layer 0/", EVENTS = LAYERS + "Canvas Events/layer 0/";

        public static void Build()
        {
            Host.Build.Begin();

            // The backend object: DataManager's Awake makes the data lists every other script fills.
            var data = Host.Build.Add<DataManager>("BackEnd");
            GameObject backEnd = data.gameObject;
            // These controllers share the BackEnd object with DataManager; BackEndManager joins
            // this same object only at the very end of Build.
            backEnd.AddComponent<BackEnd.GooglePlusWrapper>();
            // activateDaily is the only LoginController field set here; the rest keep their
            // defaults.
            backEnd.AddComponent<LoginController>().activateDaily = true;
            backEnd.AddComponent<StoreController>();
            backEnd.AddComponent<NotificationsController>();

            var lm = Host.Build.Add<LM>("LM");
            // Resources.Load returns null when no asset exists at the path, so a missing language
            // file leaves its field null instead of failing here.
            lm.xmlEspañol = Resources.Load<TextAsset>("Languages/spanish");
            lm.xmlIngles = Resources.Load<TextAsset>("Languages/english");
            lm.xmlAleman = Resources.Load<TextAsset>("Languages/german");

            var audio = Host.Build.Add<AudioManager>("AudioManager");
            // Each AudioSource sits on its own child object, so music, effects and the wheel play
            // through separate sources.
            audio.musicAS = Host.Build.Add<AudioSource>("AudioManager/Music");
            audio.sfxAS = Host.Build.Add<AudioSource>("AudioManager/SFX");
            audio.wheelAS = Host.Build.Add<AudioSource>("AudioManager/Wheel");

            // The ship and the play field.
            Skel("Game/Barco/Crew/LevelUpEffect");
            // 25 crew skeletons, the same count as the "Crew (i)" panels and the 25 portrait slots
            // further down.
            for (int i = 0; i < 25; i++) Skel("Game/Barco/Crew/CrewMember " + i);
            SkeletonAnimation captainSkel = Skel("Game/Barco/CaptainSkeleton");
            SkeletonAnimation slash = Skel("Game/Barco/Slash");
            SkeletonAnimation autoTapSlash = Skel("Game/Barco/AutoTapSlash");
            Skel("Game/boxEffect");
            Host.Build.Add<SpriteRenderer>("Game/Background");
            var waves = new GameObject[5];
            // These five wave objects become LevelController.wavesGO, so this loop sets that
            // array's length.
            for (int i = 0; i < 5; i++) waves[i] = Skel("Game/Sea/wave " + i).gameObject;
            Host.Build.Set(Host.Build.Obj("Game/DamageLayer"), "tag", "damageLayer");
            // The camera is given the tag MainCamera, the tag Unity's Camera.main looks for.
            Host.Build.Set(Host.Build.Add<Camera>("Main Camera").gameObject, "tag", "MainCamera");
            Host.Build.Add<EventSystem>("EventSystem");

            // Top bar.
            Text money = Txt(TOP + "Money"), gems = Txt(TOP + "Gems"), fame = Txt(TOP + "Fame");
            // Only Money gets a starting text; Gems and Fame keep their default text.
            money.text = "0";
            Txt(TOP + "WorldLevel"); Txt(TOP + "WorldSubLevel");
            // The EventPoints text exists only to carry EventPointsText and is not kept in a
            // local.
            Txt(TOP + "EventPoints").gameObject.AddComponent<EventPointsText>();
            Text dps = Txt(TOP + "DPS"), dpt = Txt(TOP + "DPT");
            Button video = Btn(TOP + "VideoButton");
            Button missionsButton = Btn(TOP + "MissionsButton");
            Button gemsShop = Btn(TOP + "GemsShopButton");
            // Options gets no onClick listener here, only an OpenInstantiateGO set to
            // Prefabs.Options, the same pattern as the Tavern and Social buttons.
            Btn(TOP + "OptionsButton").gameObject.AddComponent<OpenInstantiateGO>().PrefabToInstantiate = Prefabs.Options;

            // Bottom menu: layer order matters (BuyGroupSelector reads Layers children 0 and 2 by index).
            var scrollCrew = Host.Build.Add<ScrollRect>(CREW + "ScrollView");
            // The Crew (i) objects are created empty here so they sit under Content in index
            // order; Panel gives them children and a Tripulation much later, after GameController.
            for (int i = 0; i < 25; i++) Host.Build.Obj(CREW + "ScrollView/Content/Crew (" + i + ")");
            Button crewClose = Btn(CREW + "CloseButton");
            // The buy-group label starts at "x 1", matching the first flag, x1.
            Button crewGroup = Btn(CREW + "BuyGroupButton"); Txt(CREW + "BuyGroupButton/numberText").text = "x 1";
            Button artifactsButton = Btn(ARTS + "ScrollView/Content/ArtifactsButton");
            Button inventoryButton = Btn(ARTS + "ScrollView/Content/InventoryButton");
            Button artsClose = Btn(ARTS + "CloseButton");
            var scrollDeck = Host.Build.Add<ScrollRect>(DECK + "ScrollView");
            Host.Build.Obj(DECK + "ScrollView/Content/Captain");
            // Captain is created before the skills, so the Deck content's children are Captain,
            // then Skill 0 to Skill 4.
            for (int i = 0; i < 5; i++) Host.Build.Obj(DECK + "ScrollView/Content/Skill " + i);
            Button captainGroup = Btn(DECK + "BuyGroupButton"); Txt(DECK + "BuyGroupButton/numberText").text = "x 1";
            Button deckClose = Btn(DECK + "CloseButton");
            Btn(EVENTS + "ScrollView/Content/TavernButton").gameObject.AddComponent<OpenInstantiateGO>().PrefabToInstantiate = Prefabs.Tavern;
            Btn(EVENTS + "ScrollView/Content/SocialButton").gameObject.AddComponent<OpenInstantiateGO>().PrefabToInstantiate = Prefabs.Social;
            Button eventsClose = Btn(EVENTS + "CloseButton");
            // Flags_BuyGroup gets its own Canvas now; BuyGroupSelector joins this object later,
            // after Menu.
            Host.Build.Obj(LAYERS + "Flags_BuyGroup").AddComponent<Canvas>();
            // Five multiplier flags, x1 to x1000; no listener is attached to them here.
            foreach (string n in new[] { "x1", "x10", "x25", "x100", "x1000" }) Btn(LAYERS + "Flags_BuyGroup/" + n);
            var tabs = new Button[5];
            // Tab i is "button i". The New badges, tutorial components and GlobalVariables
            // references below treat 0 as captain, 1 as crew, 2 as artifacts and 3 as events.
            for (int i = 0; i < 5; i++) tabs[i] = Btn(BAR + "button" + i);
            Btn(BAR + "New Treasure Button");
            Button shop = Btn(BAR + "ShopButton");
            // The shop button starts non-interactable, yet it still receives the store listener
            // below.
            shop.interactable = false;
            Button newCrew = Btn(BAR + "NewCrewMemberButton");
            // Only the captain, crew and artifacts badges go to Menu; the events badge goes to
            // GlobalVariables.eventsNewButton.
            GameObject newCaptainBadge = Host.Build.Obj(BAR + "button0/New"), newCrewBadge = Host.Build.Obj(BAR + "button1/New");
            GameObject newArtifactsBadge = Host.Build.Obj(BAR + "button2/New"), eventsBadge = Host.Build.Obj(BAR + "button3/New");
            // Each of the five warehouse boxes gets an Animation and a halo child; the Warehouse
            // object itself becomes a Button afterwards.
            for (int i = 0; i < 5; i++) { Host.Build.Add<Animation>(BAR + "Warehouse/box_" + i); Host.Build.Obj(BAR + "Warehouse/box_" + i + "/box_halo"); }
            Button warehouseButton = Btn(BAR + "Warehouse");

            // Crew member info window.
            var crewInfo = Host.Build.Obj("Menu/UI/CrewInfo");
            // Eight skill slots, matching cm.skillImages = new Sprite[8] and the eight skill rows
            // in each crew panel.
            var skillSlots = new GameObject[8];
            var skillNames = new Text[8];
            var skillTexts = new Text[8];
            for (int i = 0; i < 8; i++)
            {
                skillSlots[i] = Img("Menu/UI/CrewInfo/Skills/Skill " + i).gameObject;
                // The level that unlocks the skill, shown until it is unlocked.
                var req = Txt("Menu/UI/CrewInfo/Skills/Skill " + i + "/t_level_requirement").gameObject.AddComponent<LanguageText>();
                // extraCharacters appends the level for slot i from the table: slot 3 gets " 100"
                // and slot 7 gets " 1000".
                req.SCREEN = GlobalConstants.T_UI; req.ID = 6; req.extraCharacters = " " + new[] { 10, 25, 50, 100, 200, 400, 800, 1000 }[i];
                skillNames[i] = Txt("Menu/UI/CrewInfo/Skills/Skill " + i + "/Name");
                skillTexts[i] = Txt("Menu/UI/CrewInfo/Skills/Skill " + i + "/Description");
            }

            // Skill bar: SkillController finds these from the time texts.
            for (int i = 0; i < 5; i++)
            {
                // Only the time texts start active (SkillController finds them); the rest shows once a skill is bought.
                Txt("SkillCanvas/SkillTimes/Skill" + i + "Time");
                Img("SkillCanvas/SkillImages/Skill" + i + "Image").gameObject.SetActive(false);
                Img("SkillCanvas/SkillImages/Skill" + i + "ImageBackground").gameObject.SetActive(false);
                Btn("SkillCanvas/SkillActivationButtons/Skill" + i + "Button").gameObject.SetActive(false);
            }

            // Windows that slide in.
            var missionCanvas = Host.Build.Obj("MissionCanvas");
            // Rect makes sure each sliding window has a RectTransform before its other components
            // go on.
            Rect(missionCanvas);
            for (int i = 0; i < 3; i++) MissionPanel("MissionCanvas/Missions/Content/Mission " + i);
            Button missionsClose = Btn("MissionCanvas/CloseButton");
            var inventoryCanvas = Host.Build.Obj("InventoryCanvas");
            Rect(inventoryCanvas);
            // Inventory and Store get a Canvas; the mission and artifact windows do not.
            inventoryCanvas.AddComponent<Canvas>();
            var artifactsCanvas = Host.Build.Obj("ArtifactsCanvas");
            Rect(artifactsCanvas);
            var placeholders = new GameObject[3];
            // Each of the three offers is a Button with a SpriteRenderer child, "Artifact"; those
            // children become ArtifactsManager.placeholdersGO.
            for (int i = 0; i < 3; i++) { Btn("ArtifactsCanvas/Offers/Offer " + i); placeholders[i] = Host.Build.Add<SpriteRenderer>("ArtifactsCanvas/Offers/Offer " + i + "/Artifact").gameObject; }
            var storeCanvas = Host.Build.Obj("StoreCanvas");
            Rect(storeCanvas);
            storeCanvas.AddComponent<Canvas>();
            Host.Build.Add<LoadingScreen>("LoadingScreen");

            // Managers with statics the others read.
            var globals = Host.Build.Add<GlobalVariables>("GlobalVariables");
            globals.gameObject.AddComponent<EventsManager>();
            // The object named Managers holds BuyConfirmation, VideoAdsManager, GoldVideo and
            // RewardVisualEffect together.
            var confirm = Host.Build.Add<BuyConfirmation>("Managers");
            confirm.buyConfirmationPopUpPrefabReference = Prefabs.BuyConfirmation;
            confirm.loadingPrefabReference = Prefabs.Loading;
            var ads = confirm.gameObject.AddComponent<VideoAdsManager>();
            confirm.gameObject.AddComponent<GoldVideo>();
            ads.buttonPrefab = video.gameObject;
            var reward = confirm.gameObject.AddComponent<RewardVisualEffect>();
            reward.gemInstance = Prefabs.GemEffect; reward.cargoBoxInstance = Prefabs.CargoBoxEffect; reward.coinInstance = Prefabs.CoinEffect;
            // The effect targets are the top-bar Gems and Money texts and the warehouse button's
            // transform.
            reward.gemsCounterTransform = gems.transform; reward.skillCanvasTransform = warehouseButton.transform; reward.coinCounterTransform = money.transform;

            var assets = Host.Build.Add<AssetLoader>("Controllers/AssetLoader");
            // Both sprite arrays are sized, but every entry stays null.
            assets.crewSkillsImages = new Sprite[9];
            assets.portraitImages = new Sprite[25];

            // GameController before the crew panels: its Start finds every "Crew (i)" while still active.
            GameObject controller = Host.Build.Obj("Controllers/GameController");
            // GameController, LevelController, DamageSystem, CoinManager, CrewManager and
            // DailyPrizeController are all added, in that order, to this one object.
            var gc = controller.AddComponent<GameController>();
            gc.goldScreenPrefabReference = Prefabs.GoldScreen;
            gc.powerIdolGO = Host.Build.Obj(TOP + "PowerIdol");
            gc.dpt_text = dpt; gc.dps_text = dps;
            var lc = controller.AddComponent<LevelController>();
            lc.enterBossButton = Btn(TOP + "EnterBossButton");
            lc.leaveBossButton = Btn(TOP + "LeaveBossButton");
            lc.pooledGameObject = Prefabs.Enemy;
            lc.fameText = Txt(TOP + "BossFame/FameText");
            // Both per-map arrays use MAX_MAP_SPRITES, so index i lines up. The sprites stay null,
            // while each skeleton slot gets a named empty asset such as "waves_2_SkeletonData".
            lc.worldMapSprites = new Sprite[LevelController.MAX_MAP_SPRITES];
            lc.backgroundToChange = Host.Build.Obj("Game/Background");
            lc.transitionScreenPrefab = Prefabs.TransitionScreen;
            lc.wavesGO = waves;
            lc.wavesSkeletons = new SkeletonDataAsset[LevelController.MAX_MAP_SPRITES];
            for (int i = 0; i < lc.wavesSkeletons.Length; i++) lc.wavesSkeletons[i] = new SkeletonDataAsset { name = "waves_" + i + "_SkeletonData" };
            lc.bossTextImage1 = Txt(TOP + "BossBanner/Text1"); lc.bossTextImage2 = Txt(TOP + "BossBanner/Text2");
            lc.bg1 = Img(TOP + "BossBanner/Bg1"); lc.bg2 = Img(TOP + "BossBanner/Bg2");
            var ds = controller.AddComponent<DamageSystem>();
            ds.hitpointsText = Txt(TOP + "EnemyHitpoints");
            ds.bossTimeText = Txt(TOP + "BossTime");
            controller.AddComponent<CoinManager>().coinPrefab = Prefabs.Coin;
            var cm = controller.AddComponent<CrewManager>();
            controller.AddComponent<DailyPrizeController>();
            Host.Build.Add<GlobalReferences>("GlobalReferences");

            fame.gameObject.AddComponent<FameText>();
            gems.gameObject.AddComponent<VirtualCurrencyText>();
            // AddComponent returns the new UpdateDamage, and GetComponent then finds that same
            // instance to point its text back at the DPS Text; DPT repeats this with its own
            // label.
            dps.gameObject.AddComponent<UpdateDamage>().type = "DPS"; dps.GetComponent<UpdateDamage>().text = dps;
            dpt.gameObject.AddComponent<UpdateDamage>().type = "DPT"; dpt.GetComponent<UpdateDamage>().text = dpt;
            Txt(TOP + "Version").gameObject.AddComponent<VersionUpdater>().androidManifestXML = Resources.Load<TextAsset>("XML/AndroidManifest");

            // MENU.TrimEnd('/') gives "Menu/UI/Bottom/Menu", the parent of Layers and
            // ButtonCanvas.
            var menu = Host.Build.Add<Menu>(MENU.TrimEnd('/'));
            menu.deckCanvas = Host.Build.Obj(LAYERS + "Canvas Deck"); menu.crewCanvas = Host.Build.Obj(LAYERS + "Canvas Crew");
            menu.artifactsCanvas = Host.Build.Obj(LAYERS + "Canvas Artifacts"); menu.eventCanvas = Host.Build.Obj(LAYERS + "Canvas Events");
            menu.newCaptainButton = newCaptainBadge; menu.newCrewButton = newCrewBadge; menu.newArtifactsButton = newArtifactsBadge;
            // n copies i for each lambda. A for loop shares one variable across iterations, so
            // capturing i directly would give every tab the final value, 5.
            for (int i = 0; i < 5; i++) { int n = i; tabs[i].onClick.AddListener(() => menu.ClickButton(n)); }
            // All four close buttons make the same call, ClickButton(99).
            foreach (Button close in new[] { crewClose, artsClose, deckClose, eventsClose }) close.onClick.AddListener(() => menu.ClickButton(99));
            // The new-crew-member button makes the same call as tab 1.
            newCrew.onClick.AddListener(() => menu.ClickButton(1));
            // BuyGroupSelector is added only once Menu and all four layers exist, because it reads
            // Layers children by index.
            Host.Build.Add<BuyGroupSelector>(LAYERS + "Flags_BuyGroup");

            cm.canvas = crewInfo;
            cm.skills = skillSlots; cm.skillImages = new Sprite[8]; cm.skillNames = skillNames; cm.skillDescriptions = skillTexts;
            cm.closeInfoButton = Btn("Menu/UI/CrewInfo/CloseButton");
            cm.crewName = Txt("Menu/UI/CrewInfo/Name"); cm.crewDescription = Txt("Menu/UI/CrewInfo/Description");
            cm.crewLevel = Txt("Menu/UI/CrewInfo/Level"); cm.portraitImage = Img("Menu/UI/CrewInfo/Portrait");
            cm.buyGroupButton = crewGroup; cm.buyGroupButtonCaptain = captainGroup; cm.newCrewMemberButton = newCrew;
            // Fill runs only after every CrewManager field above has been assigned.
            Host.Build.Fill(cm);

            // With crew false, the captain panel gets no skill rows and no InfoButton.
            var captain = Panel<Captain>(DECK + "ScrollView/Content/Captain", false);
            // The captain and CrewManager are given references to each other.
            captain.crewManager = cm; captain.captainGO = captainSkel.gameObject;
            cm.captain = captain;
            // Each Tripulation's id equals the i in its "Crew (i)" name, 0 to 24.
            for (int i = 0; i < 25; i++) Panel<Tripulation>(CREW + "ScrollView/Content/Crew (" + i + ")", true).id = i;

            // skillTypes[i] goes to Skill i, so Skill 0 is AUTOTAP and Skill 4 is
            // TAP_DAMAGE_INCREASE.
            var skillTypes = new[] { SkillController.SKILLTYPE.AUTOTAP, SkillController.SKILLTYPE.DPS_INCREASE, SkillController.SKILLTYPE.CRITICAL_CHANCE_INCREASE,
                SkillController.SKILLTYPE.CRITICAL_DAMAGE_INCREASE, SkillController.SKILLTYPE.TAP_DAMAGE_INCREASE };
            for (int i = 0; i < 5; i++)
            {
                // For i = 2, p ends in "Skill 2/". The TrimEnd below drops the slash, so
                // SkillController goes on the Skill 2 object itself, after its children exist.
                string p = DECK + "ScrollView/Content/Skill " + i + "/";
                Btn(p + "BuyButton"); Txt(p + "BuyButton/coste"); Txt(p + "BuyButton/upgrade_text");
                Txt(p + "level scroll/nivel"); Txt(p + "status_text");
                Button cooldown = Btn(p + "BuyCooldownButton"); Txt(p + "BuyCooldownButton/PriceText");
                var skill = Host.Build.Add<SkillController>(p.TrimEnd('/'));
                // All five skills get the same AutoTapSlash animation and the captain skeleton.
                skill.skillType = skillTypes[i]; skill.slashAnimation = autoTapSlash; skill.cptSkel = captainSkel; skill.buyCooldownButton = cooldown;
                Host.Build.Fill(skill);
                cooldown.gameObject.SetActive(false);
                // skillButton is not assigned in this loop, so this line relies on Fill having set
                // it; a null reference here would throw.
                skill.skillButton.SetActive(false);
            }
            // videoButton is a Button on a child of the reset button.
            Btn(DECK + "ScrollView/Content/ResetButton").gameObject.AddComponent<ResetButton>().videoButton = Btn(DECK + "ScrollView/Content/ResetButton/VideoButton");

            var warehouse = warehouseButton.gameObject.AddComponent<Warehouse>();
            // Warehouse is given the DamageSystem instance from the GameController object.
            warehouse.activateButton = warehouseButton; warehouse.ds = ds;

            var missions = Host.Build.Add<MissionManager>("MissionsManager");
            // The same Content object is handed over twice, once as its Transform and once as the
            // GameObject.
            missions.missionCanvasContent = Host.Build.Obj("MissionCanvas/Missions/Content").transform;
            missions.missionButtonPrefab = Prefabs.MissionButton;
            missions.missionsContent = Host.Build.Obj("MissionCanvas/Missions/Content");
            missions.missionNotificationImage = Host.Build.Obj(TOP + "MissionsButton/Notification");
            missions.missionNotificationText = Txt(TOP + "MissionsButton/Notification/Text");
            var missionMenu = missionCanvas.AddComponent<MoveMissionMenu>();
            missionMenu.isMissionCanvas = true;
            // The mission window opens and closes only through these two listeners setting
            // SetVisible.
            missionsButton.onClick.AddListener(() => missionMenu.SetVisible = true);
            missionsClose.onClick.AddListener(() => missionMenu.SetVisible = false);

            var inventory = inventoryCanvas.AddComponent<InventoryManager>();
            inventory.slotPrefabGO = Prefabs.Slot; inventory.emptySlotPlaceholderGO = Prefabs.EmptySlot;
            inventory.buySlotPlaceholderGO = Prefabs.BuySlot; inventory.sellArtifactPrefabGO = Prefabs.SellArtifact;
            inventory.selectedTreasureGO = Img("InventoryCanvas/SelectedTreasure").gameObject;
            Img("InventoryCanvas/SelectedTreasure/Frame"); Host.Build.Add<SpriteRenderer>("InventoryCanvas/SelectedTreasure/Image"); Txt("InventoryCanvas/SelectedTreasure/LevelText");
            inventory.descriptionContainerGO = Host.Build.Obj("InventoryCanvas/Description");
            // These nine texts and the selected-treasure children are created without being
            // assigned here, so they already exist when Fill runs on the inventory.
            foreach (string n in new[] { "TreasureName", "TreasureType", "EffectsText", "TreasureEffectsText", "MaxLvlText", "MaxLvlLabel", "DescriptionText", "NextLvlText", "NextLvlLabel" })
                Txt("InventoryCanvas/Description/" + n);
            inventory.lvlUpBtnGO = Btn("InventoryCanvas/LvlUpButton").gameObject; Txt("InventoryCanvas/LvlUpButton/Text");
            inventory.treasureFXGO = Skel("InventoryCanvas/TreasureFX");
            inventory.artifactsContainerGO = Host.Build.Add<GridLayoutGroup>("InventoryCanvas/ArtifactsScrollView/Content").gameObject;
            inventory.treasuresContainerGO = Host.Build.Add<GridLayoutGroup>("InventoryCanvas/TreasuresScrollView/Content").gameObject;
            inventory.artifactsScrollView = Host.Build.Obj("InventoryCanvas/ArtifactsScrollView");
            inventory.treasuressScrollView = Host.Build.Obj("InventoryCanvas/TreasuresScrollView");
            Host.Build.Fill(inventory);
            // artifactsButtonGO and treasuresButtonGO are not assigned above, so these listeners
            // need Fill to have set them; merchant.closeMenuButton below depends on its Fill the
            // same way.
            inventory.artifactsButtonGO.onClick.AddListener(() => inventory.SwitchScrollView = true);
            inventory.treasuresButtonGO.onClick.AddListener(() => inventory.SwitchScrollView = false);
            // The inventory opens from the Artifacts layer's InventoryButton and closes from its
            // own CloseButton.
            inventoryButton.onClick.AddListener(() => inventory.SetVisibility = true);
            Btn("InventoryCanvas/CloseButton").onClick.AddListener(() => inventory.SetVisibility = false);

            var merchant = artifactsCanvas.AddComponent<ArtifactsManager>();
            // Artifact data comes from Resources at XML/artefactos; the field is null if no such
            // asset exists.
            merchant.xmlArtifacts = Resources.Load<TextAsset>("XML/artefactos");
            merchant.placeholdersGO = placeholders;
            Host.Build.Fill(merchant);
            merchant.closeMenuButton.onClick.AddListener(() => merchant.SetVisible = false);
            artifactsButton.onClick.AddListener(() => merchant.SetVisible = true);

            var store = storeCanvas.AddComponent<StorefrontData>();
            store.storeScrollerContent = Host.Build.Obj("StoreCanvas/generalStoreGO/ScrollView/Content");
            // All six green-button fields share one prefab.
            store.storeGreenButton_1 = store.storeGreenButton_2 = store.storeGreenButton_3 = Prefabs.StoreGreenButton;
            store.storeGreenButton_4 = store.storeGreenButton_5 = store.storeGreenButton_6 = Prefabs.StoreGreenButton;
            store.storePackButton = Prefabs.StorePackButton; store.storeIdolButton = Prefabs.StoreIdolButton; store.storeFameButton = Prefabs.StoreFameButton;
            store.storePotionButton = Prefabs.StorePotionButton; store.storeChestButton = Prefabs.StoreChestButton;
            Text offline = Txt("StoreCanvas/offlineLabel");
            // The offline label starts with the text "Offline" and is handed over as a GameObject.
            offline.text = "Offline";
            store.offlineLabel = offline.gameObject;
            Host.Build.Fill(store);
            Btn("StoreCanvas/CloseButton").onClick.AddListener(() => store.SetVisibility = false);
            shop.onClick.AddListener(() => store.SetVisibility = true);
            // The bottom shop button and the top gems-shop button open the same store.
            gemsShop.onClick.AddListener(() => store.SetVisibility = true);
            gemsShop.gameObject.AddComponent<ButtonStoreControl>();

            Host.Build.Add<FriendsArtifact>("FriendsArtifact");
            Host.Build.Fill(Host.Build.Add<ChestEvent>("EventChest"));

            // Tutorial components go on tabs 0 to 3, the missions button and the shop; the loop
            // after them gives these same six buttons a CircleCollider2D.
            tabs[0].gameObject.AddComponent<TUT_BUY_CAPTAIN2>();
            tabs[1].gameObject.AddComponent<TUT_BUY_CREW2>();
            tabs[2].gameObject.AddComponent<TUT_ARTIFACTS1>();
            tabs[3].gameObject.AddComponent<TUT_SHOW_EVENTS_NEW>();
            missionsButton.gameObject.AddComponent<TUT_MISSIONS2>();
            shop.gameObject.AddComponent<TUT_SHOP2>();
            foreach (Button t in new[] { tabs[0], tabs[1], tabs[2], tabs[3], missionsButton, shop }) t.gameObject.AddComponent<CircleCollider2D>();

            globals.eventsNewButton = eventsBadge;
            globals.TreasureCanvasPrefabReference = Prefabs.TreasureCanvas;
            globals.TreasureSubstitutionPrefabReference = Prefabs.TreasureSubstitution;
            globals.TutorialPrefabReference = Prefabs.Tutorial;
            globals.popUpPrefabReference = Prefabs.PopUp;
            globals.wheelReference = Prefabs.Wheel;
            globals.ExitWindowPrefab = Prefabs.ExitWindow;
            globals.captainMenuButtonReference = tabs[0].gameObject;
            globals.crewMenuButtonReference = tabs[1].gameObject;
            globals.inventoryMenuButtonReference = inventoryButton.gameObject;
            globals.shopMenuButtonReference = shop.gameObject;
            globals.artifactsInventoryButtonReference = inventory.artifactsButtonGO.gameObject;
            globals.artifactsMerchantButtonReference = artifactsButton.gameObject;
            // GetChild(3) depends on the order in which Panel creates a panel's direct children
            // (Portrait, Background, Level, BuyButton), both here and for Crew (0) below;
            // reordering Panel changes which object is returned.
            globals.captainBuyButtonReference = captain.transform.GetChild(3).gameObject;
            globals.crewMemberBuyButtonReference = Host.Build.Obj(CREW + "ScrollView/Content/Crew (0)").transform.GetChild(3).gameObject;
            globals.missionsButtonReference = missionsButton.gameObject;
            globals.videoButtonReference = video.gameObject;
            globals.captainScrollviewReference = scrollDeck;
            globals.crewScrollviewReference = scrollCrew;
            globals.menuReference = menu;

            // CaptainAnimation goes on the captain skeleton, and the separate Slash skeleton
            // becomes its slashGO.
            var cpt = captainSkel.gameObject.AddComponent<CaptainAnimation>();
            cpt.slashGO = slash.gameObject;
            cpt.a_idle = "Idle";
            cpt.a_attack_1 = "Attack_1"; cpt.a_attack_2 = "Attack_2"; cpt.a_attack_3 = "Attack_3"; cpt.a_attack_4 = "Attack_4"; cpt.a_attack_5 = "Attack_5";

            // Last: its Start asks the device for the network state, which starts the service chain.
            Host.Build.Add<InternetChecker>("InternetChecker").popUp = Prefabs.InternetPopup;
            // After every other Start: back from the boss fight its Start loads the data at once, once all holders have registered.
            backEnd.AddComponent<BackEndManager>().playfabTitleID = "7F3A";
        }

        /// A captain or crew panel with its UI children at the indices the scripts read.
        static T Panel<T>(string path, bool crew) where T : Component
        {
            Img(path + "/Portrait"); Img(path + "/Background");
            Txt(path + "/Level/Text");
            Btn(path + "/BuyButton"); Txt(path + "/BuyButton/Cost"); Txt(path + "/BuyButton/Next");
            Txt(path + "/Name/Text");
            Txt(path + "/Damage");
            if (crew)
            {
                // Each crew panel gets eight skill rows, each an Image with a Text child, plus an
                // InfoButton.
                for (int i = 0; i < 8; i++) { Img(path + "/Skills/Skill " + i); Txt(path + "/Skills/Skill " + i + "/Text"); }
                Btn(path + "/InfoButton");
            }
            // T goes on the panel only after all of its children exist.
            return Host.Build.Add<T>(path);
        }

        /// A mission slot: 0 shine, 1 background, 2 description, 3 reward info, 4 slider, 5 completed, 6 reward button.
        static void MissionPanel(string path)
        {
            Host.Build.Obj(path + "/Shine"); Img(path + "/Background"); Txt(path + "/Description");
            Img(path + "/RewardInfo/Image"); Txt(path + "/RewardInfo/Text");
            Host.Build.Add<Slider>(path + "/Slider");
            Host.Build.Obj(path + "/Slider/Background"); Img(path + "/Slider/Fill Area/Fill"); Host.Build.Obj(path + "/Slider/Handle"); Txt(path + "/Slider/Text");
            Img(path + "/Completed"); Txt(path + "/Completed/Text");
            Btn(path + "/RewardButton");
            // Mission is added only after its seven children exist.
            Host.Build.Add<Mission>(path);
        }

        static Text Txt(string path) { return Get<Text>(path); }
        static Image Img(string path) { return Get<Image>(path); }
        /// <summary>
        /// Every button object gets an Image first, then the Button on the same object.
        /// </summary>
        static Button Btn(string path) { Img(path); return Get<Button>(path); }

        static SkeletonAnimation Skel(string path)
        {
            var s = Get<SkeletonAnimation>(path);
            // Every call replaces the data asset with a new empty one named after the GameObject's
            // name plus "_SkeletonData", even when the component already existed.
            s.skeletonDataAsset = new SkeletonDataAsset { name = s.gameObject.name + "_SkeletonData" };
            return s;
        }

        /// <summary>
        /// Returns the T already on the object at path, or adds one, so repeated calls for one path
        /// share a single component.
        /// </summary>
        static T Get<T>(string path) where T : Component
        {
            GameObject go = Host.Build.Obj(path);
            T c = go.GetComponent<T>();
            return c != null ? c : go.AddComponent<T>();
        }

        /// <summary>
        /// Adds a RectTransform only when the object has none.
        /// </summary>
        static void Rect(GameObject go) { if (go.GetComponent<RectTransform>() == null) go.AddComponent<RectTransform>(); }
    }
}
