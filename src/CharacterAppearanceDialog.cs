/*
 * Shows a modal dialog where the player picks a skin color and character, sets a name, and chooses
 * whether to share their avatar. Show loads the prefab, parents it under the active overlay and
 * hands it the save game, which Start then reads to set the controls. Toggle handlers write
 * choices straight into the save data. Naming is free the first time. Later renames cost currency
 * from tunable values: EditName asks the player, then opens the name field or routes them to buy
 * more, and Yes charges and stores the new name.
 */
using UnityEngine;
using UnityEngine.UI;

using Rebar;

using Rebar.Util;

using Rebar.Saving;

public class CharacterAppearanceDialog : StaticDialog {

    public const int NameLengthLimit = 15;

    #region Public Methods
    /// <summary>
    /// The fields are set inside the load callback, right after instantiation, so Start sees them
    /// whenever it runs after that callback.
    /// </summary>
    public static void Show ( SaveGame saveGame, bool redisplayPlayerCard = false, bool initial = false ) {
        Rebar.Util.PrefabLoader.Load ( "CharacterAppearanceDialog",
                ( GameObject loadedPrefab ) => {
                    CharacterAppearanceDialog characterAppearanceDialog = Instantiate ( loadedPrefab ).GetComponent<CharacterAppearanceDialog> ();
                    characterAppearanceDialog.transform.SetParent ( Overlay.ActiveOverlay.transform, false );
                    characterAppearanceDialog.RedisplayPlayerCard = redisplayPlayerCard;
                    characterAppearanceDialog.Initial = initial;
                    characterAppearanceDialog.SaveGame = saveGame;
                } );
    }
    #endregion

    #region Private Fields
    private SaveGame SaveGame;
    private bool RedisplayPlayerCard;
    private bool Initial;
    #endregion

    #region Inspector
    public Toggle[] SkinColors;
    public Toggle[] Characters;
    public InputField PlayerName;
    public GameObject EditNameButton;
    public Toggle ShareAvatar;
    #endregion

    #region Monobehavior Lifecycle
    protected override void Start () {

        // Stored values are clamped to the toggle arrays, e.g. a skin color of 7 with four toggles
        // turns on toggle 3.
        SkinColors[ Mathf.Clamp ( (int) SaveGame.GameData.Player.SkinColor, 0, SkinColors.Length - 1 ) ].isOn = true;
        // Character values start at 1 for the first toggle, so a stored 1 selects toggle 0, and 0
        // is clamped up to 0 too.
        Characters[ Mathf.Clamp ( (int) SaveGame.GameData.Player.Character - 1, 0, Characters.Length - 1 ) ].isOn = true;

        PlayerName.characterLimit = NameLengthLimit;
        PlayerName.text = SaveGame.GameData.Player.PlayerName;
        PlayerName.interactable = false;

        ShareAvatar.isOn = SaveGame.GameData.TeamPlay.ShareAvatar;
        // The share option's parent row is shown only when the save has a non-empty identity ID.
        ShareAvatar.transform.parent.gameObject.SetActive ( !string.IsNullOrEmpty ( SaveGame.Identity.ID ) );

        // A first-time or blank name can be typed at once, with no rename offer or charge.
        if ( Initial || string.IsNullOrEmpty( PlayerName.text ) )
            SetNameEditable ();

        base.Start ();

        // Reloading save data or showing a save conflict destroys the dialog. OnDestroy removes
        // these observers.
        NotificationCenter.DefaultCenter.AddObserver ( DestroyMe, "SaveManagerDataWillReload" );
        NotificationCenter.DefaultCenter.AddObserver ( DestroyMe, "SaveManagerConflictSceneWillDisplay" );
    }

    protected override void OnDestroy () {
        base.OnDestroy ();
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    void DestroyMe ( Notification note ) {
        Destroy ( gameObject );
    }
    #endregion

    #region Button Handlers
    public void SetSkinColor ( int index ) {
        SaveGame.GameData.Player.SkinColor = (PlayerData.PlayerSkinColor) index;
    }
    public void SetCharacter ( int value ) {
        SaveGame.GameData.Player.Character = (PlayerData.PlayerCharacterType) value;
    }

    public void SetShareAvatar ( bool share ) {
        SaveGame.GameData.TeamPlay.ShareAvatar = share;
    }

    /// <summary>
    /// Returns a price of 0 when no name is stored yet. Otherwise the tunable costs are read with
    /// the current rename count in context, and a premium cost wins when both are set.
    /// </summary>
    private void GetEditNameCost ( out int price, out CurrencyType currency ) {

        if ( string.IsNullOrEmpty ( SaveGame.GameData.Player.PlayerName) ) {
            price = 0;
            currency = CurrencyType.Basic;
        } else {
            
            EvaluatorVariables context = new EvaluatorVariables ();
            SaveGame.AddToContext ( context );

            context["renameCount"] = (int) SaveGame.GameData.Player.RenameCount;
            int basicCost = TackleBox.Instance.GetIntValue ( "Rename.BasicCost", context, -1 );
            int premiumCost = TackleBox.Instance.GetIntValue ( "Rename.PremiumCost", context, -1 );

            // A missing value reads as -1, and when both are missing a premium price of 160 is
            // used.
            if ( basicCost < 0 && premiumCost < 0 ) {
                price = 160;
                currency = CurrencyType.Premium;
            } else if ( premiumCost < 0 ) {
                price = basicCost;
                currency = CurrencyType.Basic;
            } else {
                price = premiumCost;
                currency = CurrencyType.Premium;
            }
        }
    }

    public void EditName () {
        CurrencyType editNameCurrency;
        int price; 
        GetEditNameCost ( out price, out editNameCurrency );

        string priceString;
        // A free rename gives the plain question "Do you want to change your name?".
        if ( price > 0 )
            priceString = " for " + CurrencyTypeExtensions.ToString ( editNameCurrency, price ) + "?";
        else
            priceString = "?";

        MessageQueue.GameMessages.QueueMessage ( new DialogMessage ( "Do you want to change your name" + priceString, "Confirm", "Yes", "No" ),
                ( MessageQueue.MessageResult result ) => {
                    if ( result.Result == DialogResult.Yes ) {

                        int balance = SaveGame.Currency.GetCurrency ( editNameCurrency ).Balance;
                        // Balance is checked here, but nothing is spent until Yes, which reads the
                        // cost again.
                        if ( price > 0 && balance < price ) {

                            // Copied before the field is cleared below, so a reopened dialog gets
                            // the original setting while this one skips showing the card on close.
                            bool shouldRedisplayPlayerCard = RedisplayPlayerCard;

                            // The shortfall is passed on, e.g. a price of 160 with a balance of
                            // 100 asks for 60 more.
                            AldedexPurchaseResultInsufficientCurrency purchaseResult = new AldedexPurchaseResultInsufficientCurrency ( editNameCurrency, price - balance, "changeName" );
                            purchaseResult.HandlePurchaseResult ( SaveGame, null,
                                    () => {
                                        // Each of the two callbacks reopens this dialog. This one
                                        // waits until the overlay that HandlePurchaseResult shows
                                        // is dismissed.
                                        Overlay.ActiveOverlay.AddOnDismissOverlayCallback ( ( SceneController owner ) =>
                                                        CharacterAppearanceDialog.Show ( SaveGame, shouldRedisplayPlayerCard ) );
                                    }, () => {
                                        CharacterAppearanceDialog.Show ( SaveGame, shouldRedisplayPlayerCard );
                                    }, null );

                            RedisplayPlayerCard = false;

                            DialogFinished = true;
                            Dismiss ();

                        } else {

                            SetNameEditable ();
                            PlayerName.Select ();
                        }
                    }
                } );
    }
    #endregion

    #region Keyboard Handling
    bool keyboardWasVisible;

    public override void Update () {
        base.Update ();

        // Acts only when the keyboard's visibility changes, flipping the cached flag to match.
        if ( keyboardWasVisible != TouchScreenKeyboard.visible ) {
            keyboardWasVisible = !keyboardWasVisible;

            if ( keyboardWasVisible ) {
                // While the keyboard is up, the box is anchored and pivoted at top center. Zeroing
                // the position below puts it flush against that anchor.
                DialogBox.pivot = DialogBox.anchorMax = DialogBox.anchorMin = new Vector2 ( 0.5f, 1.0f );
            } else {
                DialogBox.pivot = DialogBox.anchorMax = DialogBox.anchorMin = new Vector2 (0.5f, 0.5f);
            }

            DialogBox.anchoredPosition = Vector2.zero;
        }
    }
    #endregion

    #region Player Name
    private void SetNameEditable () {

        EditNameButton.gameObject.SetActive ( false );
        PlayerName.interactable = true;
    }

    public void SetPlayerName ( string newName ) {

        // A rejected name is rolled back to the saved name and an alert is queued.
        if ( !SwearFilter.CheckIfAllowed ( newName ) ) {
            PlayerName.text = SaveGame.GameData.Player.PlayerName;
            MessageQueue.SystemMessages.QueueAlert ( "Please try again", "Invalid Name" );
        }
    }

    public void ValidateName () {

        // Empty or disallowed text falls back to the saved name. That can still be empty on first
        // naming, which Yes then catches.
        if ( string.IsNullOrEmpty ( PlayerName.text ) ||
                !SwearFilter.CheckIfAllowed ( PlayerName.text ) ) {

            PlayerName.text = SaveGame.GameData.Player.PlayerName;
        }
    }
    #endregion

    #region Yes/No
    public override void Yes () {
        ValidateName ();

        if ( string.IsNullOrEmpty ( PlayerName.text ) ) {
            MessageQueue.SystemMessages.QueueAlert ( "Please enter a name to continue", "Name Missing",
                    new MessageQueue.MessageCallback ( ( MessageQueue.MessageResult result ) => {
                        PlayerName.Select ();
                    } ) );
            return;
        }

        DialogFinished = true;

        bool firstNaming = Initial || string.IsNullOrEmpty ( SaveGame.GameData.Player.PlayerName );
        // The comparison ignores case, so changing "Sam" to "sam" neither charges nor saves.
        if ( firstNaming || PlayerName.text.ToLowerInvariant () != SaveGame.GameData.Player.PlayerName.ToLowerInvariant () ) {

            int editNamePrice;
            CurrencyType editNameCurrency;
            GetEditNameCost ( out editNamePrice, out editNameCurrency );

            // Spend runs only for a paid rename. If it returns false, the name is not stored, but
            // the dialog still closes.
            bool paidForChange = firstNaming || editNamePrice == 0 || SaveGame.Currency.GetCurrency ( editNameCurrency ).Spend ( editNamePrice, "changeName" );

            if ( paidForChange ) {

                if ( !firstNaming ) {
                    // Only renames after the first raise the count that feeds the renameCount cost
                    // context.
                    SaveGame.GameData.Player.RenameCount = (SecureValue) ( (int) SaveGame.GameData.Player.RenameCount + 1 );
                }

                SaveGame.GameData.Player.PlayerName = PlayerName.text;
                // The HUD label is updated at once, so it does not wait for another refresh.
                Overlay.ActiveOverlay.HUD.PlayerName.text = PlayerName.text;
            }
        }

        // Runs on every confirm, even when the name is unchanged, so skin, character and sharing
        // choices are pushed too.
        SaveGame.TeamPlay.UpdateProfileIfNecessary ( null, false );

        base.Yes ();
    }

    protected override void AnimateOutAndDestroy () {
        base.AnimateOutAndDestroy ();

        // The player card is shown after the closing animation starts, unless EditName cleared the
        // flag to reopen this dialog.
        if ( RedisplayPlayerCard ) {
            Overlay.ActiveOverlay.HUD.DisplayPlayerCard ();
        }
    }
    #endregion
}
