// The start: the prefabs the scripts instantiate, built as the editor's prefab assets would hold them.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Global;

namespace Host
{
    /// Wires buttons of its own copy to methods of the copy's components, as inspector events would.
    public class Wire : MonoBehaviour
    {
        /// <summary>
        /// Each entry names a button path under this object, a component type on this object, a
        /// method on that type and an optional single argument. Entries must be in place before
        /// Awake runs, as Wire.Add puts them in while the prefab is built.
        /// </summary>
        public List<(string button, Type type, string method, object arg)> calls = new List<(string, Type, string, object)>();

        void Awake()
        {
            foreach (var c in calls)
            {
                // The component is looked up on the object Wire sits on, so the wired type must be
                // added to that same object.
                Component target = GetComponent(c.type);
                // The search includes private methods. Because GetMethod looks only by name, the
                // name must not be overloaded on the type, or reflection throws.
                MethodInfo m = c.type.GetMethod(c.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // A null argument means the method is called with no parameters. Otherwise it gets
                // exactly one.
                object[] args = c.arg == null ? null : new[] { c.arg };
                // The button path must exist under this object and carry a Button. Each listener
                // captures its own target, method and arguments.
                transform.Find(c.button).GetComponent<Button>().onClick.AddListener(() => m.Invoke(target, args));
            }
        }

        public static void Add(GameObject root, string button, Type type, string method, object arg = null)
        {
            // An existing Wire on the root is reused, so several Add calls pile up in one list.
            Wire w = root.GetComponent<Wire>() ?? root.AddComponent<Wire>();
            w.calls.Add((button, type, method, arg));
        }
    }

    /// <summary>
    /// Each field holds the object that Engine.Prefab returned for one builder. Other code reads
    /// these fields, so they are empty until Make has run.
    /// </summary>
    public static class Prefabs
    {
        public static GameObject GoldScreen, TransitionScreen, Enemy, TreasureCanvas, TreasureSubstitution, Tutorial, PopUp, Wheel,
            ExitWindow, InternetPopup, BuyConfirmation, Loading, Slot, EmptySlot, BuySlot, SellArtifact, MissionButton,
            StoreGreenButton, StorePackButton, StoreIdolButton, StoreFameButton, StorePotionButton, StoreChestButton,
            GemEffect, CargoBoxEffect, CoinEffect, Options, Tavern, Social, Coin, CloudDataWindow;

        /// Registers every prefab with the engine (again after an engine reset).
        public static void Make()
        {
            // Host registers each builder under "Prefabs/Host/" plus the name, such as
            // "Prefabs/Host/GoldScreen".
            GoldScreen = Host("GoldScreen", MakeGoldScreen);
            TransitionScreen = Host("TransitionScreen", MakeTransition);
            Enemy = Host("Enemy", MakeEnemy);
            TreasureCanvas = Host("TreasureCanvas", MakeTreasureCanvas);
            TreasureSubstitution = Host("TreasureSubstitution", MakeTreasureSubstitution);
            Tutorial = Host("Tutorial", MakeTutorial);
            PopUp = Host("PopUp", MakePopUp);
            Wheel = Host("Wheel", MakeWheel);
            ExitWindow = Host("ExitWindow", () =>
            {
                GameObject r = Root("ExitWindow");
                // The text's label comes from LanguageText, using the popup screen constant and
                // the ID given here.
                LanguageText l = T(r, "Canvas/Text").gameObject.AddComponent<LanguageText>();
                l.SCREEN = GlobalConstants.T_POPUP; l.ID = 23;
                return r;
            });
            InternetPopup = Host("InternetPopup", MakeInternetPopup);
            BuyConfirmation = Host("BuyConfirmation", () =>
            {
                // This prefab has only its layout. No script is added, so what the Yes and No
                // buttons do is set elsewhere.
                GameObject r = Root("BuyConfirmation");
                I(r, "Background"); T(r, "Popup/Text"); B(r, "Popup/YesButton"); B(r, "Popup/NoButton");
                return r;
            });
            Loading = Host("Loading", () => { GameObject r = Root("Loading"); I(r, "Background"); return r; });
            Slot = Host("Slot", () =>
            {
                // A 120 by 120 rect whose root is itself the button, with an icon and a level text
                // as children.
                GameObject r = Ui(Root("Slot"), 120); r.AddComponent<Image>(); r.AddComponent<Button>();
                I(r, "Image"); T(r, "LevelText");
                return r;
            });
            // An empty slot has the same 120 rect but no button, so it cannot be clicked.
            EmptySlot = Host("EmptySlot", () => { GameObject r = Ui(Root("EmptySlot"), 120); r.AddComponent<Image>(); return r; });
            BuySlot = Host("BuySlot", () => { GameObject r = Button(Ui(Root("BuySlot"), 120)); T(r, "PriceText"); return r; });
            SellArtifact = Host("SellArtifact", () =>
            {
                GameObject r = Root("SellArtifact");
                I(r, "Background"); I(r, "Popup");
                // The SellArtifact script is added after its Background and Popup children exist,
                // and is then passed to Build.Fill.
                Build.Fill(r.AddComponent<global::SellArtifact>());
                return r;
            });
            MissionButton = Host("MissionButton", () => Button(Root("MissionButton")));
            // Store buttons differ only in the texts created at the listed paths. Each root is a
            // button through Store.
            StoreGreenButton = Host("StoreGreenButton", () => Store("StoreGreenButton", "GemsTexts/GemsQuantityText", "PriceTexts/NormalPrice",
                "Rewards/PrizeText", "Rewards/1treasure", "Rewards/2treasure", "Rewards/3treasure", "Rewards/4treasure", "Rewards/ArtifactType",
                "PlusSign", "BandaPorcentaje/Text"));
            StorePackButton = Host("StorePackButton", () => Store("StorePackButton", "GemsTexts/GemsQuantityText", "TitleText", "RewardTexts/PrizeText",
                "RewardTexts/ArtifactType", "PriceTexts/NormalPrice", "PriceTexts/RealValueText", "PriceTexts/DiscountText"));
            StoreIdolButton = Host("StoreIdolButton", () => Store("StoreIdolButton", "PriceTexts/NormalPrice"));
            StorePotionButton = Host("StorePotionButton", () => Store("StorePotionButton", "PriceTexts/NormalPrice"));
            StoreFameButton = Host("StoreFameButton", () => Store("StoreFameButton", "DescriptionTexts/2xText", "PriceTexts/NormalPrice"));
            StoreChestButton = Host("StoreChestButton", () => Store("StoreChestButton", "DescriptionTexts/2xText", "PriceTexts/NormalPrice"));
            // The effect and coin prefabs are bare sprites with no script.
            GemEffect = Host("GemEffect", () => Sprite("GemEffect"));
            CargoBoxEffect = Host("CargoBoxEffect", () => Sprite("CargoBoxEffect"));
            CoinEffect = Host("CoinEffect", () => Sprite("CoinEffect"));
            Coin = Host("Coin", () => Sprite("Coin"));
            // CloudDataWindow is registered before Options because MakeOptions stores this field
            // in OptionsController. Moving it after Options could leave that reference null.
            CloudDataWindow = Host("CloudDataWindow", MakeCloudDataWindow);
            Options = Host("Options", MakeOptions);
            Tavern = Host("Tavern", MakeTavern);
            Social = Host("Social", MakeSocial);

            // The following prefabs are registered under their own resource-style paths, not under
            // Prefabs/Host, and no field keeps them. Scripts reach them by path.
            StandIn.Engine.Prefab("Prefabs/CargoBox", () =>
            {
                GameObject r = Sprite("CargoBox");
                // The collider lets the cargo box receive touches. The CargoBox script sits on the
                // same object.
                r.AddComponent<CircleCollider2D>();
                r.AddComponent<CargoBox>();
                return r;
            });
            StandIn.Engine.Prefab("Prefabs/UI/DailyRewards", MakeDailyRewards);
            StandIn.Engine.Prefab("Prefabs/UI/Rating Screen", () =>
            {
                GameObject r = Root("Rating Screen");
                I(r, "Background");
                // All three buttons of the rating screen share one group path, and RatingScreen is
                // added after they exist.
                B(r, "Screen/ButtonGroup/RateButton"); B(r, "Screen/ButtonGroup/NoButton"); B(r, "Screen/ButtonGroup/NeverButton");
                T(r, "Screen/esp_text"); T(r, "Screen/eng_text");
                r.AddComponent<RatingScreen>();
                return r;
            });
            StandIn.Engine.Prefab("Prefabs/Social/Friend", () =>
            {
                GameObject r = Root("Friend");
                // Each friend row has a 100 by 100 background rect and five texts under "Texts".
                Ui(O(r, "Background"), 100).AddComponent<Image>();
                foreach (string t in new[] { "UserName", "UserID", "Value", "Position", "ValueHelper" }) T(r, "Texts/" + t);
                I(r, "CrownImage"); B(r, "RemoveButton");
                return r;
            });
            // The boss enemies are registered last. Nothing above depends on them.
            MakeShichibukai();
        }

        /// <summary>
        /// Every Host prefab goes through this one path prefix. The returned object is what the
        /// matching field keeps.
        /// </summary>
        static GameObject Host(string name, Func<GameObject> build) => StandIn.Engine.Prefab("Prefabs/Host/" + name, build);

        // ---- small builders ----
        static GameObject Root(string name) => new GameObject(name);
        static GameObject O(GameObject r, string path) => Build.Obj(path, r);
        static Text T(GameObject r, string path) => Build.Add<Text>(path, r);
        static Image I(GameObject r, string path) => Build.Add<Image>(path, r);
        /// <summary>
        /// Makes the object at the path into a button and returns its Button component, which
        /// callers store or pass to Wire.
        /// </summary>
        static Button B(GameObject r, string path) => Button(O(r, path)).GetComponent<Button>();
        /// <summary>
        /// Adds an Image and then a Button to the given object and returns the same object for
        /// chaining.
        /// </summary>
        static GameObject Button(GameObject g) { g.AddComponent<Image>(); g.AddComponent<Button>(); return g; }
        static GameObject Sprite(string name) { GameObject r = Root(name); r.AddComponent<SpriteRenderer>(); return r; }
        /// <summary>
        /// Adds a SkeletonAnimation at a path below r and returns it.
        /// </summary>
        static SkeletonAnimation Skel(GameObject r, string path) => Build.Add<SkeletonAnimation>(path, r);

        /// A UI object with a rect of the given size (the scripts read rect widths).
        static GameObject Ui(GameObject g, float size)
        {
            // Gives the object a square rect of size by size. For example, Ui(g, 120) gives a
            // sizeDelta of (120, 120).
            g.AddComponent<RectTransform>().sizeDelta = new Vector2(size, size);
            return g;
        }

        static GameObject Store(string name, params string[] texts)
        {
            // The root itself is the button, and every listed path gets a Text below it.
            GameObject r = Button(Root(name));
            foreach (string t in texts) T(r, t);
            return r;
        }

        // ---- inspector prefabs of scene 0 ----
        static GameObject MakeGoldScreen()
        {
            GameObject r = Root("GoldScreen");
            I(r, "Background"); T(r, "MoneyInfo");
            // Both gold buttons carry a "Text" child for their label.
            T(B(r, "NormalGoldButton").gameObject, "Text");
            T(B(r, "DoubleGoldButton").gameObject, "Text");
            return r;
        }

        static GameObject MakeTransition()
        {
            GameObject r = Root("TransitionScreen");
            // The transition screen is built under a child named "Canvas".
            I(r, "Canvas/BackgroundImage"); T(r, "Canvas/t_WorldCompleted"); T(r, "Canvas/t_NewLevelText");
            return r;
        }

        static GameObject MakeEnemy()
        {
            GameObject r = Sprite("Enemy");
            // The animation, the collider for taps and the Enemy script all sit on the same sprite
            // object.
            r.AddComponent<SkeletonAnimation>();
            r.AddComponent<CircleCollider2D>();
            global::Enemy e = r.AddComponent<global::Enemy>();
            // These are the animation names Enemy plays when idle and when tapped.
            e.idleAnim = "idle";
            e.tapAnim = "hit";
            return r;
        }

        static GameObject MakeTreasureCanvas()
        {
            // A 720 by 720 rect with a blocking background laid first, under the treasure UI.
            GameObject r = Ui(Root("TreasureCanvas"), 720);
            I(r, "BlockingBackground");
            TreasuresManager m = r.AddComponent<TreasuresManager>();
            // The XML is loaded when this builder runs, so TreasureXml must hold its path by then.
            // The static initializer below has already run by that point, and other code may
            // change the path before Make.
            m.xmlTreasures = Resources.Load<TextAsset>(TreasureXml);
            m.backgroundImage = I(r, "Background");
            m.showTreasureButton = B(r, "RevealTreasureButton");
            m.misteryBoxAnimation = Skel(r, "RevealTreasureButton/MisteryBox");
            m.treasureFrame = I(r, "TreasureFrame");
            m.treasureImg = I(r, "TreasureImage");
            m.treasureFX = Skel(r, "TreasureFX");
            m.infoContainer = O(r, "InfoContainer");
            m.treasureNameText = T(r, "InfoContainer/TreasureName");
            m.treasureTypeText = T(r, "InfoContainer/TreasureType");
            m.treasureEffectsText = T(r, "InfoContainer/TreasureEffects");
            m.orText = T(r, "OrText");
            m.infoContainer.SetActive(false); m.orText.gameObject.SetActive(false);   // shown on the reveal
            m.getTreasureButton = B(r, "GetTreasureButton").gameObject;
            m.generateTreasureButton = B(r, "GenerateNewTreasure").gameObject;
            m.costText = T(r, "GenerateNewTreasure/CostText");
            m.discardTreasureButton = B(r, "DiscardTreasureButton");
            m.commonPercentageText = T(r, "Odds/Common");
            m.magicalPercentageText = T(r, "Odds/Magical");
            m.rarePercentageText = T(r, "Odds/Rare");
            // The paths match the buttons made just above. They are wired by method name, so
            // renaming either side breaks the link.
            Wire.Add(r, "GetTreasureButton", typeof(TreasuresManager), "ObtainTreasure");
            Wire.Add(r, "GenerateNewTreasure", typeof(TreasuresManager), "RerollTreasure");
            return r;
        }

        /// The treasure XML under Resources (the same file the inspector TextAsset held).
        public static string TreasureXml = "XML/treasures";

        static GameObject MakeTreasureSubstitution()
        {
            GameObject r = Ui(Root("TreasureSubstitution"), 720);
            I(r, "BlockingBackground");
            global::TreasureSubstitution s = r.AddComponent<global::TreasureSubstitution>();
            s.mainContainer = O(r, "MainContainer");
            // The inventory frame is its own object with an Image, and the FX and the treasure
            // image holder sit below it.
            GameObject frame = O(r, "MainContainer/InventoryTreasureFrame");
            frame.AddComponent<Image>();
            s.inventoryTreasureFX = Skel(frame, "FX");
            I(frame, "Holder/TreasureImage");
            s.inventoryTreasureFrame = frame;
            s.inventoryTreasureName = T(r, "MainContainer/InventoryTreasureName");
            s.inventoryTreasureType = T(r, "MainContainer/InventoryTreasureType");
            s.inventoryTreasureEffects = T(r, "MainContainer/InventoryTreasureEffects");
            s.moveLeftButton = B(r, "MainContainer/MoveLeftButton");
            s.moveRightButton = B(r, "MainContainer/MoveRightButton");
            s.substituteButton = B(r, "MainContainer/SubstituteButton");
            s.discardButton = B(r, "MainContainer/DiscardButton");
            s.buySlotButton = B(r, "MainContainer/BuySlotButton");
            s.buySlotPriceText = T(r, "MainContainer/BuySlotButton/PriceText");
            // The gem image and the price text are children of the buy-slot button.
            s.buySlotImage = I(r, "MainContainer/BuySlotButton/GemImage").gameObject;
            s.newTreasure = O(r, "NewTreasure");
            s.newTreasureFrame = I(r, "NewTreasure/Frame").gameObject;
            s.newTreasureImage = I(r, "NewTreasure/Image").gameObject;
            s.newTreasureFX = Skel(r, "NewTreasure/FX");
            s.newTreasureName = T(r, "NewTreasure/Name");
            s.newTreasureType = T(r, "NewTreasure/Type");
            s.newTreasureEffects = T(r, "NewTreasure/Effects");
            return r;
        }

        static GameObject MakeTutorial()
        {
            GameObject r = Root("Tutorial");
            // The close button is created first, so that Wire can find it at the same path two
            // lines on.
            B(r, "Tutorial Popup/TutorialCanvas/CloseButton");
            T(r, "Tutorial Popup/TutorialCanvas/TutorialText");
            I(r, "ContainerForHandAnimation/Hand");
            r.AddComponent<TutorialManager>();
            // A click calls ShowTutorialScreen(false) on the TutorialManager of the same copy.
            Wire.Add(r, "Tutorial Popup/TutorialCanvas/CloseButton", typeof(TutorialManager), "ShowTutorialScreen", false);
            return r;
        }

        static GameObject MakePopUp()
        {
            GameObject r = Root("PopUp");
            I(r, "Screen/Halo"); I(r, "Screen/CentralSprite");
            global::PopUp p = r.AddComponent<global::PopUp>();
            p.infoText = T(r, "Screen/InfoText");
            p.infoText2 = T(r, "Screen/InfoText2");
            p.okLeftButton = B(r, "Screen/OkLeftButton");
            p.okMiddleButton = B(r, "Screen/OkMiddleButton");
            p.cancelButton = B(r, "Screen/CancelButton");
            // Each of the three popup buttons gets a child "Text" for its label.
            foreach (Button b in new[] { p.okLeftButton, p.okMiddleButton, p.cancelButton }) T(b.gameObject, "Text");
            // The gold and gems groups each have one text below them.
            p.goldGO = O(r, "Screen/Gold");
            T(p.goldGO, "GoldText");
            p.gemsGO = O(r, "Screen/Gems");
            T(p.gemsGO, "GemText");
            p.infoID = 17;   // the no-video popup sets its texts before UpdatePopUpInfo reads this
            p.infoID2 = 12;
            return r;
        }

        static GameObject MakeWheel()
        {
            // The root is named "SpinningWheel", but the Wheel script and its collider sit on the
            // "wheel" child under Canvas.
            GameObject r = Root("SpinningWheel");
            GameObject canvas = O(r, "Canvas");
            GameObject wheelGo = O(canvas, "wheel");
            I(wheelGo, "WheelImage");
            for (int i = 0; i < 5; i++)
            {
                GameObject prize = O(wheelGo, "Prizes/prize_" + i);
                // The five prizes are 72 degrees apart, which makes a full circle of 360.
                double a = i * 72 * Math.PI / 180;
                // Places each prize at radius 200, with angle measured from straight up. Prize 0
                // sits at (0, 200) and prize 1 at about (190.2, 61.8).
                prize.transform.localPosition = new Vector3(200f * (float)Math.Sin(a), 200f * (float)Math.Cos(a), 0f);
                // Each prize carries the "wheelArea" tag and its own collider, apart from the
                // collider on the wheel.
                prize.tag = "wheelArea";
                prize.AddComponent<CircleCollider2D>();
                T(prize, "prize_text");
            }
            wheelGo.AddComponent<CircleCollider2D>();
            global::Wheel w = wheelGo.AddComponent<global::Wheel>();
            w.spinningWheelObject = canvas;
            w.backgroundLayer = Skel(canvas, "BackgroundLayer").gameObject;
            w.foregroundLayer = Skel(canvas, "ForegroundLayer").gameObject;
            w.rotatingWheel = I(canvas, "RotatingWheel").gameObject;
            w.mist = I(canvas, "Mist").gameObject;
            GameObject clacker = O(canvas, "Clacker");
            // The clacker starts at (0, 200), the same point as prize 0.
            clacker.transform.localPosition = new Vector3(0f, 200f, 0f);
            clacker.AddComponent<CircleCollider2D>();
            // The clacker refers back to the Wheel script, and its contact part refers to the
            // wheel's transform.
            clacker.AddComponent<Clacker>().wheel = w;
            clacker.AddComponent<ClackerContact>().wheel = wheelGo.transform;
            w.clacker = clacker;
            GameObject final = O(canvas, "FinalPrize");
            T(final, "prize_text");
            w.selectedPrizesGO = new GameObject[5];
            // One prize image per prize index, all under FinalPrize, next to its prize_text.
            for (int i = 0; i < 5; i++) w.selectedPrizesGO[i] = I(final, "prize_image_" + i).gameObject;
            w.finalPrizeGo = final;
            // The replay set sits under its own Canvas object inside "Empty".
            O(canvas, "Empty/Canvas").AddComponent<Canvas>();
            GameObject set = O(canvas, "Empty/Canvas/ReplaySet");
            T(set, "ReplayText");
            w.acceptButton = B(set, "AcceptPrizeButton");
            T(w.acceptButton.gameObject, "Text");
            w.rerollButton = B(set, "ReplayButton");
            T(w.rerollButton.gameObject, "Text");
            // The reroll button has both a label and a gem price text.
            T(w.rerollButton.gameObject, "GemText");
            w.videoButton = B(set, "VideoButton");
            w.replaySet = set;
            return r;
        }

        static GameObject MakeInternetPopup()
        {
            GameObject r = Root("InternetPopup");
            I(r, "Background");
            global::InternetPopup p = r.AddComponent<global::InternetPopup>();
            p.infoText = T(r, "Screen/InfoText");
            // The popup's single OK button is stored as okMiddleButton and has a "Text" label.
            p.okMiddleButton = B(r, "Screen/OkButton");
            T(p.okMiddleButton.gameObject, "Text");
            return r;
        }

        static GameObject MakeCloudDataWindow()
        {
            // A 720 rect with MoveMissionMenu and CloudSync on the same root. Only the two login
            // buttons are stored in CloudSync.
            GameObject r = Ui(Root("CloudDataWindow"), 720);
            r.AddComponent<MoveMissionMenu>();
            T(r, "InfoText"); B(r, "CloseMenuButton"); B(r, "ReUploadButton");
            CloudSync c = r.AddComponent<CloudSync>();
            c.FacebookLogin = B(r, "FacebookLogin");
            c.GoogleLogin = B(r, "GoogleLogin");
            return r;
        }

        static GameObject MakeOptions()
        {
            GameObject r = Root("Options");
            // Options is its own Canvas, and OptionsController sits on the same root.
            r.AddComponent<Canvas>();
            OptionsController o = r.AddComponent<OptionsController>();
            o.InfoContainer = O(r, "InfoContainer");
            B(r, "InfoContainer/CloudUploadButton"); B(r, "InfoContainer/CloudDownloadButton");
            o.NotificationsButton = B(r, "InfoContainer/NotificationsButton");
            T(o.NotificationsButton.gameObject, "Text");
            foreach (string n in new[] { "LanguageButton", "RateButton", "SFXButton", "MusicButton", "FacebookButton", "TwitterButton",
                "ContactButton", "CreditsButton", "HelpButton", "StatisticsButton" })
                Build.Set(o, n, B(r, "InfoContainer/" + n));
            o.PlaceHolderFlag = I(r, "InfoContainer/LanguageButton/Flag");
            // The flags are bare sprites that carry only a name.
            o.SpanishFlag = new Sprite { name = "flag_es" }; o.EnglishFlag = new Sprite { name = "flag_en" }; o.GermanFlag = new Sprite { name = "flag_de" };
            // Button labels in the player's language (Options texts).
            foreach (var (n, id) in new[] { ("LanguageButton", 1), ("SFXButton", 2), ("MusicButton", 3), ("RateButton", 5), ("CreditsButton", 6),
                ("HelpButton", 7), ("StatisticsButton", 10), ("CloudUploadButton", 12), ("CloudDownloadButton", 13) })
            {
                // Each label is a child of a button created above. Its text comes from the Options
                // screen and the ID given here.
                LanguageText l = T(r, "InfoContainer/" + n + "/Label").gameObject.AddComponent<LanguageText>();
                l.SCREEN = "Options"; l.ID = id;
            }
            o.userID = T(r, "InfoContainer/UserID");
            o.RestartGameLabel = T(r, "InfoContainer/RestartGameLabel");
            o.CreditsContainer = O(r, "CreditsContainer");
            o.HelpContainer = O(r, "HelpContainer");
            o.StatisticsContainer = O(r, "StatisticsContainer");
            // StatisticsManager sits on the root, while its text lives inside StatisticsContainer.
            r.AddComponent<StatisticsManager>().statisticsText = T(r, "StatisticsContainer/StatisticsText");
            // The three sub-screens start hidden.
            foreach (GameObject g in new[] { o.CreditsContainer, o.HelpContainer, o.StatisticsContainer }) g.SetActive(false);
            o.CloseWindowButton = B(r, "CloseWindowButton");
            o.CloudDataWindowPrefab = CloudDataWindow;
            return r;
        }

        static GameObject MakeSocial()
        {
            GameObject r = Root("Social");
            // Shared path prefixes for the friend management area and the artifact description.
            const string mf = "Container/ManageFriends/", desc = "Container/ArtifactContainer/DescriptionBackground/";
            B(r, mf + "AddFriendButton");
            // The friend list content gets a 600 by 600 rect.
            Ui(O(r, "Container/Friendlist/Scroll View/Viewport/Content"), 600);
            B(r, "Container/Friendlist/RefreshFriendlistButton");
            B(r, "Container/ExitButton");
            foreach (string t in new[] { "NameText", "LevelText", "Value1Text", "Value2Text", "Value3Text", "UpgradeText" }) T(r, desc + t);
            T(r, mf + "FriendsCounter/FriendsCounterText");
            B(r, mf + "FriendsCounter/InfoButton");
            I(r, mf + "RemoveFriendConfirmation/Background");
            B(r, mf + "RemoveFriendConfirmation/Popup/YesButton");
            B(r, mf + "RemoveFriendConfirmation/Popup/NoButton");
            T(r, mf + "RemoveFriendConfirmation/Popup/NameText");
            SocialPopup popup = r.AddComponent<SocialPopup>();
            popup.popup = O(r, "InfoPopup");
            popup.messageText = T(r, "InfoPopup/MessageText");
            // The info popup is stored first and then hidden.
            popup.popup.SetActive(false);
            SocialScreen s = r.AddComponent<SocialScreen>();
            // A real InputField, so Game's "type" command can set it. For example, "type
            // IdInputField 12345" finds it by the end of its path.
            s.idInputField = Build.Add<InputField>(mf + "IdInputField", r);
            return r;
        }

        static GameObject MakeTavern()
        {
            GameObject r = Root("Tavern");
            I(r, "Background");
            B(r, "Canvas/ButtonBack");
            // Three posters with ids 0, 1 and 2 go in the scroll content.
            for (int i = 0; i < 3; i++) Poster(O(r, "Scroll View/Viewport/Content/WantedPoster_" + i), i);
            const string bs = "BossSelectedScreen/";
            I(r, bs + "Background");
            // The large poster on the boss screen uses id -1.
            Poster(O(r, bs + "WantedPoster_Big"), -1);
            B(r, bs + "ButtonFight");
            T(B(r, bs + "ButtonFightWithGems").gameObject, "Text");
            B(r, bs + "ButtonBack");
            T(r, bs + "WarningText");
            B(r, "TavernTutorial/BackgroundButton");
            // The tavern controller and its tutorial script are added after all the children
            // exist.
            r.AddComponent<S_TavernController>();
            r.AddComponent<TUT_TAVERN>();
            return r;
        }

        /// A wanted poster: child 0 the image, child 1 the five texts, the select button and the cross.
        static void Poster(GameObject p, int id)
        {
            // The calls follow the child order listed above, so reordering them could change which
            // child is which.
            I(p, "PosterImage");
            foreach (string t in new[] { "DeadOrAlive", "Name", "Surname", "Reward", "Level" }) T(p, "Texts/" + t);
            Button select = B(p, "SelectBossButton");
            I(p, "Cross");
            // The poster script gets its id and its select button. The texts and the cross are
            // left to lookup under the poster.
            S_WantedPoster w = p.AddComponent<S_WantedPoster>();
            w.id = id;
            w.selectBossButton = select;
        }

        // ---- Resources prefabs ----
        static GameObject MakeDailyRewards()
        {
            GameObject r = Root("DailyRewards");
            I(r, "Background");
            // Days run from 1 to 5, and each DailyPrize keeps its 1-based day.
            for (int d = 1; d <= 5; d++)
            {
                GameObject day = O(r, "Prize_Groups/Day_" + d);
                T(day, "InfoText");
                foreach (string p in new[] { "p_collected", "p_coins", "p_gold_boost", "p_gem", "p_dps_boost", "p_treasure" })
                    I(day, "Prize/" + p).gameObject.SetActive(false);
                day.AddComponent<DailyPrize>().day = d;
            }
            I(r, "Boat");
            // Two header texts are both created.
            T(r, "Header_Texts/Daily_Bonus_ESP"); T(r, "Header_Texts/Daily_Bonus_ENG");
            T(B(r, "Collect_Button").gameObject, "Text");
            r.AddComponent<DailyUI>();
            return r;
        }

        /// The boss-event enemies (two minion waves and the boss of each of the three bosses) and the damage number.
        static void MakeShichibukai()
        {
            // Three bosses with three prefabs each, registered as, for example,
            // "Prefabs/Shichibukai/Boss 1/s_1_2" for the second minion wave of boss 1.
            for (int id = 0; id < 3; id++)
                foreach (string n in new[] { "s_" + id + "_1", "s_" + id + "_2", "s_" + id })
                {
                    string name = n;
                    StandIn.Engine.Prefab("Prefabs/Shichibukai/Boss " + id + "/" + name, () =>
                    {
                        // Each builder captures its own name, so every prefab object carries its
                        // own file name.
                        GameObject r = Sprite(name);
                        r.AddComponent<SkeletonAnimation>();
                        r.AddComponent<CircleCollider2D>();
                        r.AddComponent<S_Enemy>();
                        return r;
                    });
                }
            StandIn.Engine.Prefab("Prefabs/Shichibukai/DamageText", () =>
            {
                GameObject r = Root("DamageText");
                // The damage number is itself the Text, with an Outline and an icon child.
                r.AddComponent<Text>();
                r.AddComponent<Outline>();
                I(r, "IconImage");
                return r;
            });
        }
    }
}
