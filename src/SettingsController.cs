/*
 * Drives the settings screen and its sub-panels for account details, username, logout and credits.
 * Awake looks up every label, input field and canvas group by scene path, and registers server
 * response handlers that OnDestroy removes again; Start then fills the toggle labels from
 * PlayerPrefs. Button handlers either flip a preference, store it and refresh its label, or swap
 * which canvas group is shown. The account and username forms validate input, send a request and
 * record the send time; the matching response handler or the timeout check in Update, whichever
 * comes first, clears that pending state and writes the feedback text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.ui;

public class SettingsController : MonoBehaviour
{
    #region VAR
    private UnityEngine.UI.Text soundText;
	private UnityEngine.UI.Text chatText;
	private UnityEngine.UI.Text graphicsText;
	private UnityEngine.UI.Text notificationsText;
    private UnityEngine.UI.Text versionText;

	//Account Info
	private UnityEngine.UI.Text accountInfoFeedbackText;
	private UnityEngine.UI.Text usernameInfoFeedbackText;
	private UnityEngine.UI.Text softCurrencyText;

	// CanvasGroups
	private CanvasGroup settingsCanvasGroup;
	private CanvasGroup accountInfoCanvasGroup;
	private CanvasGroup usernameInfoCanvasGroup;
	private CanvasGroup logoutInfoCanvasGroup;
	private CanvasGroup creditsCanvasGroup;

	// TextFields
	private UnityEngine.UI.InputField _emailInputField;
	private UnityEngine.UI.InputField _passwordInputField;
	private UnityEngine.UI.InputField _usernameInputField;

	/// <summary>
	/// Each flag marks a request that awaits a reply and that Update should watch for a timeout; it
	/// is set on send and cleared by its response, its exit button or the timeout.
	/// </summary>
	private bool showAccountInfoTimeout = false;
	private bool showUsernameTimeout = false;
	/// <summary>
	/// Seconds used both by the resend guards and by the timeout message. With a send at time t, a
	/// second click at t+3 is ignored, and if no reply has come, Update shows SERVERTIMEOUT once
	/// more than 8 seconds have passed.
	/// </summary>
	private int _maxWaitTime = 8;
	/// <summary>
	/// MinValue means nothing is pending: the time elapsed since it is enormous, so the send guards
	/// pass at once.
	/// </summary>
	private DateTime _sentAccountInfoToServer = DateTime.MinValue;
	private DateTime _sentUsernameToServer = DateTime.MinValue;
		
    #endregion VAR

    #region LIFECYCLE METHODS
    /// <summary>
    /// Start runs after Awake, so the label fields found there are already set when the labels are
    /// filled here.
    /// </summary>
    private void Start () 
    {
		UpdateSoundButtonGUI();
		UpdateChatButtonGUI();
	    UpdateGraphicsButtonGUI();
	    UpdateNotificationsButtonGUI();
        versionText.text = "v " + ApplicationConfig.Singleton().GetFullAppVersion();
	}
		
	public void Awake()
	{
		// Each lookup uses a fixed hierarchy path; if an object is missing or renamed, Find
		// returns null and the GetComponent call throws, which stops the rest of Awake.
		settingsCanvasGroup = GameObject.Find("Canvas UI/Settings UI/BackgroundSettings").GetComponent<CanvasGroup>();
		accountInfoCanvasGroup = GameObject.Find("Canvas UI/Settings UI/AccountPanel").GetComponent<CanvasGroup>();
		usernameInfoCanvasGroup = GameObject.Find("Canvas UI/Settings UI/UsernamePanel").GetComponent<CanvasGroup>();						
		logoutInfoCanvasGroup = GameObject.Find("Canvas UI/Settings UI/LogoutPanel").GetComponent<CanvasGroup>();
		creditsCanvasGroup = GameObject.Find("Canvas UI/Settings UI/CreditsBackground").GetComponent<CanvasGroup>();

		_emailInputField = GameObject.Find("Canvas UI/Settings UI/AccountPanel/Panel/Email/Email Inputfield").GetComponent<UnityEngine.UI.InputField>();
		_passwordInputField = GameObject.Find("Canvas UI/Settings UI/AccountPanel/Panel/Password/Password Inputfield").GetComponent<UnityEngine.UI.InputField>();
		accountInfoFeedbackText = GameObject.Find("Canvas UI/Settings UI/AccountPanel/Panel/FeedbackText").GetComponent<UnityEngine.UI.Text>();

		_usernameInputField = GameObject.Find("Canvas UI/Settings UI/UsernamePanel/Panel/Username/Username Inputfield").GetComponent<UnityEngine.UI.InputField>();
		usernameInfoFeedbackText = GameObject.Find("Canvas UI/Settings UI/UsernamePanel/Panel/FeedbackText").GetComponent<UnityEngine.UI.Text>();
		softCurrencyText = GameObject.Find("Canvas UI/Settings UI/UsernamePanel/Top Panel/Text").GetComponent<UnityEngine.UI.Text>();
		
		soundText = GameObject.Find("Canvas UI/Settings UI/BackgroundSettings/TopButtonGroup/SoundGroup/Button/Text").GetComponent<UnityEngine.UI.Text>();
		chatText = GameObject.Find("Canvas UI/Settings UI/BackgroundSettings/TopButtonGroup/ChatGroup/Button/Text").GetComponent<UnityEngine.UI.Text>();
		graphicsText = GameObject.Find("Canvas UI/Settings UI/BackgroundSettings/TopButtonGroup/GraphicsGroup/Button/Text").GetComponent<UnityEngine.UI.Text>();
		notificationsText = GameObject.Find("Canvas UI/Settings UI/BackgroundSettings/MiddleButtonGroup/NotificationsGroup/Button/Text").GetComponent<UnityEngine.UI.Text>();
        
		versionText = GameObject.Find("Canvas UI/Settings UI/BackgroundSettings/VersionText").GetComponent<UnityEngine.UI.Text>();

		
		// Server replies of these two types are routed to the handlers below; OnDestroy
		// deregisters the same two types.
		SocialServerMessageParser.RegisterSecureMessageEvent(MessageType.CHANGE_USERNAME, EditNameServerResponse);
		SocialServerMessageParser.RegisterSecureMessageEvent(MessageType.UPDATE_ACCOUNT_INFO, AccountInfoServerResponse);	
	    // The soft currency subscription is made only for an existing user whose data is loaded;
	    // OnDestroy uses the same test to remove it.
	    if(!ApplicationConfig.Singleton().CreateNewUser && SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().Data() != null)
	    {
               SocialServerInterface.Singleton().Data().OnChangeSoftCurrency += UpdateSoftCurrencyLabel;			
	    }

	}
	
	public void OnDestroy()
	{
		SocialServerMessageParser.DeregisterSecureMessageEvent(MessageType.CHANGE_USERNAME);
		SocialServerMessageParser.DeregisterSecureMessageEvent(MessageType.UPDATE_ACCOUNT_INFO);
        if(!ApplicationConfig.Singleton().CreateNewUser && SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().Data() != null)
        {
               SocialServerInterface.Singleton().Data().OnChangeSoftCurrency -= UpdateSoftCurrencyLabel;
        }
		
	}

	/// <summary>
	/// On each frame this checks both pending requests for a timeout and then handles the back key.
	/// </summary>
	private void Update() 
	{
		if(showAccountInfoTimeout) {
			// Only the message and the flag change here; the send time is kept, and since more
			// than 8 seconds have passed, the send button works again.
			if((DateTime.UtcNow-_sentAccountInfoToServer).TotalSeconds > _maxWaitTime) {
				accountInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("SERVERTIMEOUT");
				showAccountInfoTimeout = false;
			}
			else
			{
				// DO NOTHING
			}
		}
		
		if(showUsernameTimeout) {
			if((DateTime.UtcNow-_sentUsernameToServer).TotalSeconds > _maxWaitTime) {
				usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("SERVERTIMEOUT");
				showUsernameTimeout = false;
			}
		}
		
		// Escape stands for the Android back button, and it is also read when running in the
		// editor.
		if (Application.platform == RuntimePlatform.Android || Application.isEditor) 
		{
			// GetKey is true on every frame while the key is held, so each branch first asks
			// AndroidButtonClickIsToFast and returns early when it reports true.
			if (Input.GetKey(KeyCode.Escape)) 
				{
				// Android back button pressed
				if(accountInfoCanvasGroup.alpha == 1) {
					if(ApplicationConfig.Singleton().AndroidButtonClickIsToFast()) 
					{
						return;
					}
					OnAccountInfoExitButtonClick();
				} else if(logoutInfoCanvasGroup.alpha == 1) {
					if(ApplicationConfig.Singleton().AndroidButtonClickIsToFast()) 
					{
						return;
					}
					OnLogoutExitButtonClick();
				} else if(creditsCanvasGroup.alpha == 1) {
					if(ApplicationConfig.Singleton().AndroidButtonClickIsToFast()) 
					{
						return;
					}
					OnCreditsExitButtonClick();
				} else if(usernameInfoCanvasGroup.alpha == 1) {
					if(ApplicationConfig.Singleton().AndroidButtonClickIsToFast()) 
					{
						return;
					}
					OnEditNameExitButtonClick();
				} else if(this.gameObject.GetComponent<CanvasGroup>().alpha == 1) {
					if(ApplicationConfig.Singleton().AndroidButtonClickIsToFast()) 
					{
						return;
					}
					GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().LoadMainMenu();
				}
				return;
			}


		}
	}
	
	#endregion LIFECYCLE METHODS

	#region UTIL METHODS
	
	// Updates current Sound state
	private void UpdateSoundButtonGUI() 
	{
		// GetInt gives 0 for a missing key, so sound shows OFF until it has been stored as 1; the
		// chat and notification labels below follow the same rule.
		int sound = PlayerPrefs.GetInt("sound");
		if (sound == 1) 
		{
			soundText.text = Localization.Singleton().GetTextOnKey("ON");
		} 
		else 
		{
			soundText.text = Localization.Singleton().GetTextOnKey("OFF");
		}
	}

	// Updates current Chat state
	private void UpdateChatButtonGUI() 
	{
		int chat = PlayerPrefs.GetInt("chat");
		if (chat == 1) 
		{
			chatText.text = Localization.Singleton().GetTextOnKey("ON");
		} 
		else 
		{
			chatText.text = Localization.Singleton().GetTextOnKey("OFF");
		}
	}

	// Updates current Notification state
	private void UpdateNotificationsButtonGUI()
	{
		int notifications = PlayerPrefs.GetInt("notifications");
		if (notifications == 1) 
		{
			notificationsText.text = Localization.Singleton().GetTextOnKey("ON");
		} 
		else 
		{
			notificationsText.text = Localization.Singleton().GetTextOnKey("OFF");
		}
	}

	private void UpdateGraphicsButtonGUI()
	{
		int graphics = PlayerPrefs.GetInt("graphics");
		// A stored value that matches none of the three settings leaves the label as it was.
		if (graphics == (int)GraphicsSetting.Low) 
		{
			graphicsText.text = Localization.Singleton().GetTextOnKey("LOW");
		} 
		else if (graphics == (int)GraphicsSetting.Medium) 
		{
			graphicsText.text = Localization.Singleton().GetTextOnKey("MEDIUM");
		}
		else if (graphics == (int)GraphicsSetting.High) 
		{
			graphicsText.text = Localization.Singleton().GetTextOnKey("HIGH");
		}
	}
    #endregion UTIL METHODS

	#region BUTTON METHODS

	// When Sound button is clicked
	public void OnSoundButtonClick() 
	{
		int newValue = PlayerPrefs.GetInt("sound");

		// Any value other than 1, a missing key included, toggles to 1; SoundPlayer.loaded is
		// cleared in both branches.
		if (newValue == 1) 
		{
			newValue = 0;

			// Reset sound variable
			SoundPlayer.loaded = false;	
		} 
		else 
		{
			newValue = 1;

			// Reset sound variable
			SoundPlayer.loaded = false;	
		}
		PlayerPrefs.SetInt("sound", newValue);	
		
		// With sound off, the two looping tracks are stopped; with it on, the toggle click plays
		// and the menu music and water ambience start.
		switch(newValue) {
		case 0:
			// Stop looping Sounds 
			SoundPlayer.Stop("Mus/Menu");
			SoundPlayer.Stop("Amb/Menuwater");
			break;
		default:
			//load and play looping sounds
			SoundPlayer.Play("UI/Toggle");
			SoundPlayer.Play("Mus/Menu", Fabric.EventAction.PlaySound);
			SoundPlayer.Play("Amb/Menuwater", Fabric.EventAction.PlaySound);
			break;
		}
		
		// Update Button text
		UpdateSoundButtonGUI();
	}
	
	// When Chat button is clicked
	public void OnChatButtonClick() 
	{
		int newValue = PlayerPrefs.GetInt("chat");
		SoundPlayer.Play("UI/Toggle");

		if (newValue == 1) 
		{
			newValue = 0;
		} 
		else 
		{
			newValue = 1;
		}
		PlayerPrefs.SetInt("chat", newValue);		
		
		// Update Button text
		UpdateChatButtonGUI();
	}

	// When Graphics button is clicked
	public void OnGraphicsButtonClick() 
	{
		// The cycle goes Low, Medium, High, then back to Low; any other stored value also becomes
		// Low.
		GraphicsSetting newValue = (GraphicsSetting)PlayerPrefs.GetInt("graphics");
		SoundPlayer.Play("UI/Toggle");

		if (newValue == GraphicsSetting.Low) 
		{
			newValue = GraphicsSetting.Medium;
		} 
		else if (newValue == GraphicsSetting.Medium) 
		{
			newValue = GraphicsSetting.High;
		} 
		else 
		{
			newValue = GraphicsSetting.Low;
		}
		PlayerPrefs.SetInt("graphics", (int)newValue);
        // The new setting is stored in PlayerPrefs and also handed to ApplicationConfig.
        ApplicationConfig.Singleton().GraphicSettings = newValue;
		
		// Update Button text
		UpdateGraphicsButtonGUI();
	}

	// When Facebook button is clicked
	public void OnFacebookButtonClick() 
	{
		SoundPlayer.Play("UI/Toggle");
	}
	
	// ----------------------------------- Account Info ---------------------------------
	
	// When Account Info button is clicked
	public void OnAccountInfoButtonClick() 
	{
		SoundPlayer.Play("UI/Toggle");
		
		// Opening a sub-panel shows its group and hides the settings group; the matching exit
		// handler reverses the pair.
		CanvasGroupUtils.ShowCanvasGroup(accountInfoCanvasGroup);		
		CanvasGroupUtils.HideCanvasGroup(settingsCanvasGroup);
	}

	// When Exit Account Info button is clicked
	public void OnAccountInfoExitButtonClick() 
	{
		SoundPlayer.Play("UI/Toggle");

		// Leaving the panel clears the feedback and the pending send time, so reopening it allows
		// an immediate resend.
		accountInfoFeedbackText.text = string.Empty;
		_sentAccountInfoToServer = DateTime.MinValue;	
		showAccountInfoTimeout = false;

		CanvasGroupUtils.ShowCanvasGroup(settingsCanvasGroup);
		CanvasGroupUtils.HideCanvasGroup(accountInfoCanvasGroup);
	}
	
    // Update Soft currency label UI
    public void UpdateSoftCurrencyLabel()
    {
        // Concatenating with the empty string turns the currency value into its text form.
        softCurrencyText.text = string.Empty + SocialServerInterface.Singleton().Data().GetSoftCurrency();
    }


	// When Send Info button is clicked
	public void OnAccountInfoSendInfoButtonClick() 
	{
		// Blocks a resend while a request is pending: the check passes only if nothing was sent or
		// the last send is at least 8 seconds old.
		if((DateTime.UtcNow-_sentAccountInfoToServer).TotalSeconds  < _maxWaitTime) {
			return;
		}
		
		string email = _emailInputField.text;
        // An empty email gives ENTEREMAIL and an invalid one gives INVALIDEMAIL, and neither sends
        // anything. The password is checked the same way, but only after the email passes.
        if (email.Length > 0)
        {
            var emailResult = TextInputValidator.IsEmailValid(email);
            if (emailResult != TextInputResult.VALID)
            {
                accountInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("INVALIDEMAIL");
                return;
            }
        }
        else
        {
            accountInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("ENTEREMAIL");
            return;
        }

		string password = _passwordInputField.text;

        if (password.Length > 0)
        {
            if (TextInputValidator.IsPasswordValid(password) != TextInputResult.VALID)
            {
                accountInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("INVALIDPASSWORD");
                return;
            }
        }
        else
        {
            accountInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("ENTERPASSWORD");
            return;
        }

		accountInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("UPDATINGACCOUNT");
		
		// The send time and the flag are set before the message goes out, so the guard and the
		// timeout check in Update apply from this moment.
		_sentAccountInfoToServer = DateTime.UtcNow;
		showAccountInfoTimeout = true;
	    SocialServerInterface.Singleton().SendChangeEmailPasswordMessage(email, password);
	}

    public void AccountInfoServerResponse(SocialServerResponse message)
    {
        // Any reply clears the pending state, so a new send is allowed at once and the timeout
        // message will not show.
        _sentAccountInfoToServer = DateTime.MinValue;
        showAccountInfoTimeout = false;

        // EMAIL_IN_USE gets its own text; every other non-success code shares SOMETHINGWENTWRONG.
        if (message.ErrorCode == ServerError.EMAIL_IN_USE)
        {
            accountInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("EMAILINUSE");
        }
        else if (message.ErrorCode != ServerError.SUCCESS)
        {
            accountInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("SOMETHINGWENTWRONG");
        }
        else
        {
            accountInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("ACCOUNTUPDATED");
        }
    }

	// When Notification button is clicked
	public void OnNotificationButtonClick()
	{
		int newValue = PlayerPrefs.GetInt("notifications");
		SoundPlayer.Play("UI/Toggle");

		if (newValue == 1) 
		{
			newValue = 0;
		} 
		else 
		{
			newValue = 1;
		}
		
		// The new value is stored and the label refreshed. The same value is then passed for all
		// three fields of a SetPushNotificationSettingsRequest, which is serialized and queued to
		// the server.
		PlayerPrefs.SetInt("notifications", newValue);		
		
		// Update Button text
		UpdateNotificationsButtonGUI();

		// If updating notifications setting 
		SocialServerInterface.Singleton().QueueStringToEntryPoint(new SetPushNotificationSettingsRequest(newValue, newValue, newValue).Serialize());
	}
	
	// ------------------------------ LOGOUT USER
	// When Logout button is clicked
	public void OnLogoutButtonClick() 
	{
		SoundPlayer.Play("UI/Button");		
		
		CanvasGroupUtils.ShowCanvasGroup(logoutInfoCanvasGroup);		
		CanvasGroupUtils.HideCanvasGroup(settingsCanvasGroup);
	}

	// When Exit Logout button is clicked
	public void OnLogoutExitButtonClick() 
	{
		SoundPlayer.Play("UI/Back");

		CanvasGroupUtils.ShowCanvasGroup(settingsCanvasGroup);
		CanvasGroupUtils.HideCanvasGroup(logoutInfoCanvasGroup);
	}
	
    // Logs user off and returns user to login view log players off
    public void OnLogoutAcceptButtonClick()
    {
        // Logout order: automatic reconnect is switched off and the local session state is reset
        // before Disconnect. All preferences are then wiped and the defaults restored, and
        // CreateNewUser is set before the main menu scene loads.
        SoundPlayer.Play("UI/Button");
        SocialServerInterface.Singleton().SetShouldAutomaticallyReconnect(false);
        SocialServerInterface.Singleton().NotSyncedWithServer();
        SocialServerInterface.Singleton().ResetData();
        SocialServerInterface.Singleton().SetValidSessionStatus(false);
        SocialServerInterface.Singleton().Disconnect();

        // Remove all preferences
        PlayerPrefs.DeleteAll();

        // Reset all settings
        ApplicationConfig.Singleton().SetDefaultSettingValuesIfNotSet();

        ApplicationConfig.Singleton().CreateNewUser = true;
        Application.LoadLevel(MenuScenes.MAIN_MENU);
    }
	// ----------------------------------- Username ---------------
	
	// When Edit Name button is clicked
    public void OnEditNameButtonClick()
    {
        // The label is refreshed on opening because the currency event is subscribed only for
        // existing users with loaded data.
        UpdateSoftCurrencyLabel();
        SoundPlayer.Play("UI/Button");
        CanvasGroupUtils.ShowCanvasGroup(usernameInfoCanvasGroup);
        CanvasGroupUtils.HideCanvasGroup(settingsCanvasGroup);
    }

	// When Exit button is clicked
	public void OnEditNameExitButtonClick() 
	{
		SoundPlayer.Play("UI/Back");
		
		usernameInfoFeedbackText.text = string.Empty;
        _sentUsernameToServer = DateTime.MinValue;
        showUsernameTimeout = false;

		CanvasGroupUtils.ShowCanvasGroup(settingsCanvasGroup);
		CanvasGroupUtils.HideCanvasGroup(usernameInfoCanvasGroup);
	}

	// When Send Info button is clicked
	public void OnEditNameSendInfoButtonClick() 
	{
		// This is the same 8-second resend guard as in the account form, using the username send
		// time.
		if((DateTime.UtcNow-_sentUsernameToServer).TotalSeconds  < _maxWaitTime) {
			return;
		}
        string username = _usernameInputField.text;

        if (username.Length > 0)
        {
            // Spaces are removed only after the length check, so input made only of spaces reaches
            // the validator as an empty string.
            username = username.Replace(" ", string.Empty);
            // Each validator result maps to its own message; a result other than the four listed
            // leaves the feedback text unchanged, and nothing is sent.
            TextInputResult result = TextInputValidator.IsUsernameValid(username);
            if (result == TextInputResult.VALID)
            {
                usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("UPDATINGUSERNAME");
                _sentUsernameToServer = DateTime.UtcNow;
                showUsernameTimeout = true;
                SocialServerInterface.Singleton().SendChangeUsernameMessage(username);

            }
            else if (result == TextInputResult.SHORT)
            {
                usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("SHORTUSERNAME");
            }
            else if (result == TextInputResult.LONG)
            {
                usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("LONGUSERNAME");
            }
            else if (result == TextInputResult.INVALIDCHAR)
            {
                usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("INVALIDCHARACTERS");
            }
        }
        else
        {
            usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("ENTERUSERNAME");
            return;
        }
	}

	/// <summary>
	/// Clears the pending state as the account handler does, then maps CANT_AFFORD_NAME,
	/// NOT_A_NEW_NAME and NEW_NAME_IS_BANNED to their own texts and any other failure to
	/// SOMETHINGWENTWRONG.
	/// </summary>
	public void EditNameServerResponse(SocialServerResponse message)
	{
        _sentUsernameToServer = DateTime.MinValue;
        showUsernameTimeout = false;

        if (message.ErrorCode != ServerError.SUCCESS)
        {
            if (message.ErrorCode == ServerError.CANT_AFFORD_NAME)
            {
                usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("CANTAFFORDNAME");
            }
            else if (message.ErrorCode == ServerError.NOT_A_NEW_NAME)
            {
                usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("NOTANEWNAME");
            }
            else if (message.ErrorCode == ServerError.NEW_NAME_IS_BANNED)
            {
                usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("NEWNAMEBANNED");
            }
            else
            {
                usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("SOMETHINGWENTWRONG");
            }
        }
        else
        {
            usernameInfoFeedbackText.text = Localization.Singleton().GetTextOnKey("USERNAMEUPDATED");
            
            // On success the reply is cast to ChangeUsernameResponse to read the new name and
            // code; the cast throws if a successful reply of this type is any other class.
            ChangeUsernameResponse usernameResponse = (ChangeUsernameResponse)message;
            
            SocialServerInterface.Singleton().Data().SetNewUsername(usernameResponse.Username, usernameResponse.UsernameCode);
            // After the new name is stored, the local soft currency balance is lowered by a fixed
            // 1000.
            SocialServerInterface.Singleton().Data().AddSoftCurrency(-1000);
        }
	}
	
	// ----------------------------------- Credits ----------------
	
	// When Credits button is clicked
	public void OnCreditsButtonClick() 
	{
		SoundPlayer.Play("UI/Toggle");

		CanvasGroupUtils.ShowCanvasGroup(creditsCanvasGroup);
		CanvasGroupUtils.HideCanvasGroup(settingsCanvasGroup);
	}

	// When Exit Credit button is clicked
	public void OnCreditsExitButtonClick() 
	{
		SoundPlayer.Play("UI/Back");

		CanvasGroupUtils.ShowCanvasGroup(settingsCanvasGroup);
		CanvasGroupUtils.HideCanvasGroup(creditsCanvasGroup);
	}
	
	#endregion BUTTON METHODS
	
}
