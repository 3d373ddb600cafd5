// Scene 1's account panels as the scene holds them: the login/create-user UI (tagged
// "CreateNewUserUI", its CreateUserLoginController with the Inspector references set) and the
// settings UI carrying SettingsController, its sub-panels hidden. Everything under them is
// placeholder scene content.
using Assets.Scripts.com.syvefen.blackfish.ui;
using Assets.Scripts.com.syvefen.blackfish.utils;
using UnityEngine;
using UnityEngine.UI;

public static class AccountPanels
{
    public static void Build()
    {
        // Inspector references are assigned while this object is inactive, because it is
        // deactivated here and reactivated at the end. The controller's Awake and OnEnable
        // therefore run only after every field below is set. Adding the component while the object
        // is active would run them against null references.
        GameObject login = GameObject.Find("Canvas UI/CreateUser&Login UI");
        login.tag = "CreateNewUserUI";
        login.SetActive(false);
        CreateUserLoginController controller = login.AddComponent<CreateUserLoginController>();
        controller._createUserLoginCanvasGroup = login.GetComponent<CanvasGroup>();
        controller._createUserButton = Group(login, "CreateUser Button");
        controller._loginButton = Group(login, "Login Button");
        controller._backgroundPanel = Group(login, "Background Panel");
        controller._createUserPanel = Group(login, "CreateUser Panel");
        controller._usernameInputField = Field(login, "CreateUser Panel/Panel/Username/Username Inputfield");
        controller._loginPanel = Group(login, "Login Panel");
        controller._emailInputField = Field(login, "Login Panel/Panel/Email/Email Inputfield");
        controller._passwordInputField = Field(login, "Login Panel/Panel/Password/Password Inputfield");
        login.SetActive(true);

        GameObject settings = GameObject.Find("Canvas UI/Settings UI");
        // All four settings sub-panels are hidden before SettingsController is added, so the
        // controller starts with them already hidden.
        foreach (string panel in new[] { "AccountPanel", "UsernamePanel", "LogoutPanel", "CreditsBackground" })
            CanvasGroupUtils.HideCanvasGroup(Group(settings, panel));
        settings.AddComponent<SettingsController>();
    }

    /// <summary>
    /// Transform.Find resolves the path relative to parent. A path that does not resolve throws a
    /// NullReferenceException. An object that exists but lacks the component yields null.
    /// </summary>
    private static CanvasGroup Group(GameObject parent, string path)
    {
        return parent.transform.Find(path).gameObject.GetComponent<CanvasGroup>();
    }

    private static InputField Field(GameObject parent, string path)
    {
        return parent.transform.Find(path).gameObject.GetComponent<InputField>();
    }
}
