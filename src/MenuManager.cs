/*
 * Switches between the main, lobby and empty menus by toggling their GameObjects through static
 * methods on the single scene instance. Opening the main or lobby menu hides all the others first,
 * while the empty menu opens on top and shows a text line that closing resets.
 */
using UnityEngine;
using TMPro;

public class MenuManager : SingletonMonobehaviour<MenuManager>
{
    #region Menu UI Objects
    [Header("Menu UI Objects")]
    [SerializeField] GameObject mainMenuObject;
    [SerializeField] GameObject lobbyMenuObject;
    [SerializeField] GameObject emptyMenuObject;
    #endregion Menu UI Objects
    #region Private Member Variables
    TextMeshProUGUI emptyMenuContextUI;

    void Awake()
    {
        EnsureSingleton();
        // The empty menu is turned on before the text lookup, and CloseAllMenus must come after
        // the assignment because it writes to that text.
        OpenEmptyMenu();
        emptyMenuContextUI = Util.FindByName<GameObject>("EmptyMenuContext (TMP)").GetComponent<TextMeshProUGUI>();
        CloseAllMenus();
    }
    #endregion Private Member Variables
    #region Menu Functions
    public static void OpenMainMenu()
    {
        CloseAllMenus();
        _instance.mainMenuObject.SetActive(true);
    }

    public static void OpenLobbyMenu()
    {
        CloseAllMenus();
        _instance.lobbyMenuObject.SetActive(true);
    }

    public static void CloseAllMenus()
    {
        _instance.mainMenuObject.SetActive(false);
        _instance.lobbyMenuObject.SetActive(false);
        _instance.emptyMenuObject.SetActive(false);
        SetEmptyMenuText(string.Empty);
    }

    #region Empty Menu
    public static void OpenEmptyMenu()
    {
        _instance.emptyMenuObject.SetActive(true);
    }

    /// <summary>
    /// Set this after any CloseAllMenus call, since closing clears the text.
    /// </summary>
    public static void SetEmptyMenuText(string text)
    {
        _instance.emptyMenuContextUI.text = text;
    }
    #endregion Empty Menu
    #endregion Menu Functions
}
