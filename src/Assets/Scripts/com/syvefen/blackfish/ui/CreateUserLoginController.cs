/*
 * Drives the pre-game account screen: it switches canvas groups between a two-button chooser and
 * the create-user or login panels, checks typed input and sends register or login requests through
 * the social server singleton. Awake finds the loading overlay and both feedback texts by scene
 * path and registers four response handlers, which OnDestroy removes again. Showing the scene
 * sends a device-id check, and the reply either registers a generated name for a first-time user
 * or offers a device login. Each send stamps a UTC time that both throttles repeat presses and
 * lets Update report a timeout. A successful reply stores the player id and token and connects.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.com.syvefen.blackfish.network;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.secure;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.analytics;

namespace Assets.Scripts.com.syvefen.blackfish.ui {
	
	public class CreateUserLoginController : MonoBehaviour {

		public CanvasGroup 	_createUserLoginCanvasGroup;
		public CanvasGroup	_createUserButton;
		public CanvasGroup	_loginButton;
		private CanvasGroup	_loadingOverlay;
		public CanvasGroup 	_backgroundPanel;

		public CanvasGroup  _createUserPanel;
		public InputField 	_usernameInputField;
		private Text		createUserFeedbackText;
		/// <summary>
		/// Seconds used twice: as the window in which repeat confirm presses are ignored and as the
		/// point after which Update reports a server timeout.
		/// </summary>
		private int			_maxWaitTime = 8 ;
		private bool		showCreateUserTimeout;
		/// <summary>
		/// MinValue means no request is pending, since UtcNow minus MinValue is far above
		/// _maxWaitTime and the throttle in OnConfirmCreateUser lets the next press through.
		/// </summary>
		private System.DateTime _sentCreateUserToServer = System.DateTime.MinValue;
		private string 		_usernameThatWasUsed;
		
		public CanvasGroup 	_loginPanel;
		public InputField 	_emailInputField;
		public InputField 	_passwordInputField;
		private Text		loginFeedbackText;
		private bool		showLoginTimeout;
		private System.DateTime _sentLoginRequestToServer = System.DateTime.MinValue;

		/// <summary>
		/// Suffixed with a random number from 1 to 998 in RestigsterFirstTimeUser, because the int
		/// overload of Random.Range excludes its upper bound.
		/// </summary>
		public static string PREMADE_NAME = "LandCrab";

		private Transform 	_mainCamera;

		// Public methods

		public void ShowCreateUserLoginMenu() {
			CanvasGroupUtils.ShowCanvasGroup(_createUserLoginCanvasGroup);
		}

		public void HideCreateUserLoginMenu() {
			// Only the login feedback is cleared here; the create-user feedback text keeps its
			// last message.
			loginFeedbackText.text = string.Empty;
			CanvasGroupUtils.HideCanvasGroup(_createUserLoginCanvasGroup);
		}

		private void HideAll() {
			CanvasGroupUtils.HideCanvasGroup(_createUserPanel);
			CanvasGroupUtils.HideCanvasGroup(_loginPanel);
			CanvasGroupUtils.HideCanvasGroup(_backgroundPanel);
			CanvasGroupUtils.HideCanvasGroup(_loginButton);
			CanvasGroupUtils.HideCanvasGroup(_createUserButton);
		}

		private void ShowButtons() {
			CanvasGroupUtils.ShowCanvasGroup(_loginButton);
			CanvasGroupUtils.ShowCanvasGroup(_createUserButton);
			CanvasGroupUtils.HideCanvasGroup(_createUserPanel);
			CanvasGroupUtils.HideCanvasGroup(_loginPanel);
			CanvasGroupUtils.HideCanvasGroup(_backgroundPanel);
		}

		public void ShowCreateUserPanel() {
			CanvasGroupUtils.HideCanvasGroup(_loginButton);
			CanvasGroupUtils.HideCanvasGroup(_createUserButton);
			CanvasGroupUtils.ShowCanvasGroup(_createUserPanel);
			CanvasGroupUtils.ShowCanvasGroup(_backgroundPanel);
			CanvasGroupUtils.HideCanvasGroup(_loginPanel);
		}
		
		public void ShowLoginPanel() {
			CanvasGroupUtils.HideCanvasGroup(_loginButton);
			CanvasGroupUtils.HideCanvasGroup(_createUserButton);
			CanvasGroupUtils.HideCanvasGroup(_createUserPanel);
			CanvasGroupUtils.ShowCanvasGroup(_loginPanel);
			CanvasGroupUtils.ShowCanvasGroup(_backgroundPanel);
		}

		private void RegisterNewUserName(string username) {
			// The length check runs before spaces are stripped, so a name made only of spaces
			// passes it and reaches the validator as an empty string.
			if(username.Length > 0) {
				// For example, "Land Crab" becomes "LandCrab", and that stripped form is what gets
				// validated, sent and stored for retries.
				username =  username.Replace(" ",string.Empty);
				// Any result other than the four handled below leaves the feedback text unchanged
				// and sends nothing.
				TextInputResult result = TextInputValidator.IsUsernameValid(username);
				if(result == TextInputResult.VALID) {
					string uniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
					string language = Application.systemLanguage.ToString();
					string cpuName = SystemInfo.processorType;
					string deviceModel = SystemInfo.deviceModel;
					string operatingSystem = SystemInfo.operatingSystem;
					string minBuild = ApplicationConfig.Singleton().GetMinBuild().ToString();
					// The timestamp and flag are set before sending so that Update's timeout clock
					// and the confirm throttle both start from this send.
					_sentCreateUserToServer = System.DateTime.UtcNow;
					showCreateUserTimeout = true;
					_usernameThatWasUsed = username;
					SocialServerInterface.Singleton().SendRegisterMessage(username,uniqueIdentifier,language,cpuName,deviceModel,operatingSystem,minBuild);
					createUserFeedbackText.text = "Creating a new account...".ToUpper();
				}
				else if(result == TextInputResult.SHORT) {
					createUserFeedbackText.text = "To short username".ToUpper();
				}
				else if(result == TextInputResult.LONG) {
					createUserFeedbackText.text = "To long username".ToUpper();
				}
				else if(result == TextInputResult.INVALIDCHAR) {
					createUserFeedbackText.text = "Invalid characters in name".ToUpper();
				}
			}
			else {
				createUserFeedbackText.text = "Please enter a username".ToUpper();
			}
		}

		public void OnConfirmCreateUser() {
			// If a request went out at t and the button is pressed again at t+5, then 5 < 8 and
			// the press is dropped. Auto-registration and RetryRegisterUser call
			// RegisterNewUserName directly and skip this check.
			if((System.DateTime.UtcNow - _sentCreateUserToServer).TotalSeconds < _maxWaitTime) {
				return; // allow time before sending new request
			}
			
			string username =  _usernameInputField.text;
			RegisterNewUserName(username);
		}
		
		public void OnConfirmLogin() {
			
			if((System.DateTime.UtcNow - _sentLoginRequestToServer).TotalSeconds < _maxWaitTime) {
				return; // allow time before sending new request
			}
			
			string email = _emailInputField.text;
			// Email is checked before password, and only the first failing field's message is
			// shown. No timestamp is set on failure, so the player can correct the input and press
			// again at once.
			if(email.Length > 0) {
				TextInputResult result = TextInputValidator.IsEmailValid(email);
				if(result != TextInputResult.VALID) {
					loginFeedbackText.text = "Invalid email".ToUpper();
					return;
				}
			}
			else {
				loginFeedbackText.text = "Please enter an email".ToUpper();
				return;
			}
			string password = _passwordInputField.text;
			if(password.Length > 0) {
				TextInputResult result = TextInputValidator.IsPasswordValid(password);
				if(result != TextInputResult.VALID) {
					loginFeedbackText.text = "Invalid password".ToUpper();
					return;
				}
			}	
			else {
				loginFeedbackText.text = "Please enter a password".ToUpper();
				return;
			}

			// Reached only when both fields are non-empty and valid; from here the throttle and
			// the Update timeout apply.
			_sentLoginRequestToServer = System.DateTime.UtcNow;
			showLoginTimeout = true;
			
			loginFeedbackText.text = "Logging into account".ToUpper();
			
			SocialServerInterface.Singleton().SendLoginCredentialsMessage(email,password);

		}

		public void OnShowCreateUserLoginScene()
		{
			// Sent every time the scene is shown, whatever the first-time flag says; the reply
			// arrives in CheckForRegisteredDeviceIdResponse.
			SocialServerInterface.Singleton().SendCheckForRegisteredDeviceIdMessage(new CheckForRegisteredDeviceIdRequest(SystemInfo.deviceUniqueIdentifier).Serialize());

			// First-time users see the loading overlay instead of the buttons while the device
			// check and auto-registration run.
			if(ApplicationConfig.Singleton().FirstTimeUser == true) {
				BlackfishAnalytics.TrackOnboardingStagesPreGame(1);
				HideAll();
				CanvasGroupUtils.ShowCanvasGroup(_loadingOverlay);
				_loadingOverlay.GetComponentInChildren<Text>().text = "Loading tutorial...".ToUpper();
			}
		}

		private static System.Action ha;

		/// <summary>
		/// Callback for the no-connection overlay raised in Update; it resends the last name tried.
		/// </summary>
		private void RetryRegisterUser() {
			RegisterNewUserName(_usernameThatWasUsed);
		}

		/// <summary>
		/// Clearing both flags stops Update from overwriting the feedback later. The timestamps are
		/// left as they are, so the confirm throttle still holds for up to _maxWaitTime.
		/// </summary>
		public void OnCancel() {
			loginFeedbackText.text = string.Empty;
			createUserFeedbackText.text = string.Empty;
			showLoginTimeout = false;
			showCreateUserTimeout = false;
			ShowButtons();
		}

		// Monobehaviour events

		public void Awake()	{
			// Moves the camera to a fixed position for this screen.
			_mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>();
			_mainCamera.transform.position = new Vector3(0.0f,0.7f,1.0f);
			// These lookups depend on exact hierarchy paths; if a path no longer matches, Find
			// returns null and the GetComponent call throws.
			_loadingOverlay = GameObject.Find("Canvas UI/Loading Overlay").GetComponent<CanvasGroup>();
			loginFeedbackText = GameObject.Find("Canvas UI/CreateUser&Login UI/Login Panel/Panel/FeedbackText").GetComponent<Text>();
			createUserFeedbackText = GameObject.Find("Canvas UI/CreateUser&Login UI/CreateUser Panel/Panel/FeedbackText").GetComponent<Text>();
			// Handlers are keyed by response type; OnDestroy deregisters the same four types.
			SocialServerMessageParser.RegisterSecureMessageEvent(SocialServerResponseType.REGISTER_RESPONSE,CreateUserResponseFromServer);
			SocialServerMessageParser.RegisterSecureMessageEvent(SocialServerResponseType.CHECK_FOR_REGISTERED_DEVICE_ID_RESPONSE, CheckForRegisteredDeviceIdResponse);
			SocialServerMessageParser.RegisterSecureMessageEvent(SocialServerResponseType.LOGIN_DEVICE_ID_RESPONSE, DeviceIdLoginResponse);
			SocialServerMessageParser.RegisterSecureMessageEvent(SocialServerResponseType.LOGIN_CREDENTIALS_RESPONSE,LoginResponseFromServer);

		}

		public void OnDestroy() {
			SocialServerMessageParser.DeregisterSecureMessageEvent(SocialServerResponseType.REGISTER_RESPONSE);
			SocialServerMessageParser.DeregisterSecureMessageEvent(SocialServerResponseType.CHECK_FOR_REGISTERED_DEVICE_ID_RESPONSE);
			SocialServerMessageParser.DeregisterSecureMessageEvent(SocialServerResponseType.LOGIN_DEVICE_ID_RESPONSE);
			SocialServerMessageParser.DeregisterSecureMessageEvent(SocialServerResponseType.LOGIN_CREDENTIALS_RESPONSE);
		}

		/// <summary>
		/// A device-id login reply goes through the credential-login path, so on success it must
		/// cast to LogInCredentialsResponse there.
		/// </summary>
		public void DeviceIdLoginResponse(SocialServerResponse message) {
			LoginResponseFromServer(message);
		}

		public void Start() {
			ShowButtons();
		}

		/// <summary>
		/// The flag is cleared before registering, so the generated-name registration happens at
		/// most once while the flag stays false, even if this is called again from the declined
		/// overlay.
		/// </summary>
		private void RestigsterFirstTimeUser() {
			if(ApplicationConfig.Singleton().FirstTimeUser == true) {
				BlackfishAnalytics.TrackOnboardingStagesPreGame(2);
				ApplicationConfig.Singleton().FirstTimeUser = false;
				// For example, a roll of 42 gives "LandCrab42", which then goes through the same
				// stripping and validation as a typed name.
				string premadeName = PREMADE_NAME + Random.Range(1,999);
				RegisterNewUserName(premadeName);
				Debug.Log("create user with name " + premadeName);
			}
		}

		public void CheckForRegisteredDeviceIdResponse(SocialServerResponse message) {
			CheckForRegisteredDeviceIdResponse response = (CheckForRegisteredDeviceIdResponse) message;
			// A null username means the server knows no account for this device.
			if(response.Username == null) { // first time user
				RestigsterFirstTimeUser();
			}
			else {
				Debug.Log("Got device login data");
				// The prompt appears only in the main menu scene. Accepting posts a device-id
				// login; the other choice calls RestigsterFirstTimeUser, which does nothing unless
				// the first-time flag is still set.
				if(Application.loadedLevel == MenuScenes.MAIN_MENU) {
					CustomOverlay.ShowWithTextAndActionAndNoChoice(
						"Account found","Login as " + response.Username + "?",
						GameObject.Find("Canvas UI").transform,
						() => {SocialServerInterface.Singleton().PostSocialServerMessage(new LoginDeviceIdRequest(SystemInfo.deviceUniqueIdentifier));},
						RestigsterFirstTimeUser
						);
				}
			}
		}
		
		public void LoginResponseFromServer(SocialServerResponse message) {
			// Clearing the flag and resetting the timestamp stops the timeout message and lets the
			// next login press through without waiting.
			showLoginTimeout = false;
			_sentLoginRequestToServer = System.DateTime.MinValue;
			if(message.ErrorCode != ErrorCodes.SUCCESS) {
				loginFeedbackText.text = "Wrong email or password".ToUpper();
			}
			else {
				HideAll();
				CanvasGroupUtils.ShowCanvasGroup(_loadingOverlay);
				_loadingOverlay.GetComponentInChildren<Text>().text = "Logging into account...".ToUpper();
				SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();
				// The cast is done only on success, where the reply carries the player id and auth
				// token to store before connecting.
				LogInCredentialsResponse credentialsResponse = (LogInCredentialsResponse) message;
				socialServerInterface.StoreAuthenticationCredentials(credentialsResponse.playerId,credentialsResponse.authToken);
				socialServerInterface.Connect();
			}
		}
		
		public void CreateUserResponseFromServer(SocialServerResponse message) {
			showCreateUserTimeout = false;
			_sentCreateUserToServer = System.DateTime.MinValue;
			// Every non-success code shows the same message.
			if(message.ErrorCode != ErrorCodes.SUCCESS) {
				createUserFeedbackText.text = "Invalid username".ToUpper();
			}
			else {
				BlackfishAnalytics.TrackOnboardingStagesPreGame(3);
				// Set before connecting so the onboarding flag is already in the config when the
				// connection goes ahead.
				ApplicationConfig.Singleton().StartGameOnboarding = true;
				HideAll();
				CanvasGroupUtils.ShowCanvasGroup(_loadingOverlay);
				_loadingOverlay.GetComponentInChildren<Text>().text = "Loading tutorial...".ToUpper();
				RegisterResponse registerResponse = (RegisterResponse) message;

				SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();
				socialServerInterface.StoreAuthenticationCredentials(registerResponse.playerId,registerResponse.authToken);
				socialServerInterface.Connect();
			}
		}
		
		public void Update() {
			if(showLoginTimeout) {
				// The comparison is strict and the flag is cleared afterwards, so the timeout
				// message is written once, on the first frame past _maxWaitTime.
				if((System.DateTime.UtcNow - _sentLoginRequestToServer).TotalSeconds > _maxWaitTime) {
					loginFeedbackText.text = "Server timeout - try again...".ToUpper();
					showLoginTimeout = false;
				}
			}
			
			if(showCreateUserTimeout) {
				if((System.DateTime.UtcNow - _sentCreateUserToServer).TotalSeconds > _maxWaitTime) {
					Debug.Log("showCreateUserTimeout");
					createUserFeedbackText.text = "Server timeout - try again...".ToUpper();
					showCreateUserTimeout = false;
					// The overlay appears only while the create-user panel is not fully shown, as
					// during auto-registration when the feedback text is hidden. Its action
					// resends _usernameThatWasUsed.
					if(_createUserPanel.alpha != 1.0f && Application.loadedLevel == MenuScenes.MAIN_MENU) {
						CustomOverlay.ShowWithTextAndAction(
							"No connection","Please check your network connection and try again",
							GameObject.Find("Canvas UI").transform,
							RetryRegisterUser
							);
					}
				}
			}
		}

	}
	
}
