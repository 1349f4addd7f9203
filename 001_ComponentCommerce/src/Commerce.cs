/*
 * Root MonoBehaviour of the commerce UI. It exposes itself through a static Instance and gives
 * shared access to the session, message box, terms popup, waiting indicator and the login and home
 * controllers. Start loads the login and home scenes additively, finds their controllers and
 * initializes them, then shows the splash screen for its duration and lands on login. Navigation
 * between login and home goes through GotoLogin and GotoHome. Every frame, Update sends global
 * keyboard input to the message box or to the selected UI element, and cached content files are
 * deleted when the application quits.
 */
using System;
using System.Collections;
using System.IO;
using BestHTTP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EditorInterface;

namespace Component_Commerce
{
    public class Commerce : MonoBehaviour
    {
        /// <summary>
        /// Returns false until Start has assigned the instance; after that it defers to the session
        /// controller.
        /// </summary>
        public static bool HasSession => Instance != null && Instance.Session.HasSession;
        public static Commerce Instance => instance;

        public IContentEditor Editor => commerceEditor;
        public GameObject EditorRootGameObject => commerceEditorRootGameObject;

        public HomeController HomeController => homeController;

        public LoginController LoginController => loginController;

        public DebugHelper DebugHelper => debugHelper;

        public MessageBox MessageBox => messageBox;

        public SessionController Session => session;
        public TermsPopup Terms => termsPopup;

        public bool Waiting
        {
            // Write-only; it forwards the value to the waiting indicator's ShowOrHide.
            set => waiting.ShowOrHide(value);
        }

        /// <summary>
        /// Function attached to "onEditorChange" event present in "Commerce.unity" scene
        /// </summary>
        public void EditorChanged(string name)
        {
            // The name argument is ignored, so subscribers only learn that the editor changed.
            OnEditorHasChanges?.Invoke();
        }

        public void Focus(Selectable inputField)
        {
            // Focus is set later by a coroutine; see FocusCoroutine.
            StartCoroutine(FocusCoroutine(inputField));
        }

        public void GotoHome()
        {
            // Navigate from login to Home
            loginController.ShowOrHide(false);
            homeController.ShowOrHide(true);
            // Goes to the home tab for the user's role, committing the current tab's pending
            // changes first when it has any.
            homeController.ChangeTabCheckingSave(HomeController.HomeKey);
        }

        public void GotoLogin()
        {
            // Navigate from Home to Login
            // Then reset the state of login controller
            session.Logout();
            // The session is logged out before the screens swap, and hiding home also clears its
            // unread-notification icon.
            homeController.ShowOrHide(false);
            loginController.ShowOrHide(true);
            loginController.GotoLogin();
        }

        public void ShowPopupNetworkProblem(Action callback = null)
        {
            // The same callback is wired to both buttons, so it runs however the box is closed,
            // including through Return or Escape in GlobalKeyboardEvents.
            MessageBox.Show(
                title: "Network Error",
                subtitle: null,
                content: "There was an error with the network. Please try again",
                footer: null,
                yesText: null,
                noText: "OK",
                center: true,
                showInputField: false,
                yes: callback,
                no: callback,
                highlightYes: false,
                highlightNo: false
                );
        }

        public void ShowTermsOtherTimes()
        {
            // The first delegate runs when the terms are accepted; the second, GotoLogin, runs
            // when they are declined and logs the session out.
            termsPopup.Show(_ =>
            {
                // Navigate
                Instance.Session.User.AcceptedTerms = true;
                // Records acceptance on the in-memory session user and clears the waiting
                // indicator before the congrats view is shown.
                Instance.Waiting = false;

                // Hide terms
                termsPopup.Hide();

                // Show congrats page, on the login screen in place of home
                homeController.ShowOrHide(false);
                loginController.ShowOrHide(true);
                Instance.LoginController.GotoCongrats();
                
            }, GotoLogin);

        }

        public void RegisterCommerce(IContentEditor editor, GameObject editorRootGameObject)
        {
            // Stored for the Editor and EditorRootGameObject properties, replacing any earlier
            // registration.
            commerceEditor = editor;
            commerceEditorRootGameObject = editorRootGameObject;
        }

        private static IEnumerator FocusCoroutine(Selectable selectable)
        {
            // Waiting until the end of the frame lets the rest of this frame's UI updates finish
            // before the selection is set.
            yield return new WaitForEndOfFrame();
            var inputField = selectable.GetComponent<InputField>();
            if (inputField != null)
            {
                // For an InputField, activation also puts it into text-entry mode rather than only
                // selecting it.
                inputField.ActivateInputField();
            }
            selectable.Select();
        }

        private void GlobalKeyboardEvents()
        {
            // An open message box takes priority: Return confirms and Escape cancels, and nothing
            // else is handled that frame.
            if (messageBox.gameObject.activeInHierarchy)
            {
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    messageBox.ButtonYes();
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    messageBox.ButtonNo();
                    return;
                }
            }

            var eventSystem = EventSystem.current;

            if (eventSystem == null)
            {
                return;
            }

            var gameObject = eventSystem.currentSelectedGameObject;

            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return;
            }

            // Elements inside a content editor, and autocomplete items, keep their own key
            // handling, so global Tab and Return handling stops here.
            if (gameObject.GetComponentInParent(typeof(IContentEditor)))
            {
                return;
            }

            if (gameObject.GetComponent(typeof(IAutocompleteItem)))
            {
                return;
            }

            var selectable = gameObject.GetComponent<Selectable>();

            if (selectable == null)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // Shift+Tab moves up and Tab moves down, following the Selectable's navigation; at
                // either end nothing happens.
                var next = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)
                    ? selectable.FindSelectableOnUp()
                    : selectable.FindSelectableOnDown();

                if (next == null)
                {
                    return;
                }

                next.Select();

                var inputField = next.GetComponent<InputField>();
                if (inputField != null)
                {
                    inputField.ActivateInputField();
                }

                return;
            }

            if (Input.GetKeyDown(KeyCode.Return))
            {
                var button = selectable.GetComponent<Button>();

                if (button != null)
                {
                    // Selection is cleared before the click runs, so the button is no longer the
                    // selected object while its handlers execute.
                    eventSystem.SetSelectedGameObject(null);
                    button.onClick.Invoke();
                }
            }
        }


        private IEnumerator Start()
        {
            // Init CommerceUtility singleton
            CommerceUtility.Intance.CommerceStart();

            // Assigned before the additive scene loads, so objects in those scenes can reach
            // Commerce.Instance, and HasSession can turn true from here on.
            instance = this;
            // Turns off HTTP response caching and cookies globally for the HTTP library.
            HTTPManager.IsCachingDisabled = true;
            HTTPManager.IsCookiesEnabled = false;

            splashscreen.gameObject.SetActive(true);
            messageBox.gameObject.SetActive(false);
            termsPopup.gameObject.SetActive(false);
            waiting.gameObject.SetActive(false);

            // Both scenes must finish loading before FindObjectOfType runs, because the
            // controllers live there. FindObjectOfType returns only active objects, so the
            // controllers are deactivated just after being found.
            yield return SceneManager.LoadSceneAsync("CommerceLogin", LoadSceneMode.Additive);
            yield return SceneManager.LoadSceneAsync("CommerceHome", LoadSceneMode.Additive);

            // These replace any controllers assigned in the inspector.
            loginController = FindObjectOfType<LoginController>();
            homeController = FindObjectOfType<HomeController>();

            loginController.gameObject.SetActive(false);
            homeController.gameObject.SetActive(false);

            // Stored preferences are loaded before the controllers are initialized.
            UserPreferences.Load();

            loginController.Initialize();
            homeController.Initialize();

            yield return new WaitForSeconds(splashscreen.Duration);

            // GotoLogin also calls Logout on the session before the splash screen is removed.
            GotoLogin();

            splashscreen.gameObject.SetActive(false);
        }

        private void Update()
        {
            GlobalKeyboardEvents();
        }

        public void ClearCachedContentData()
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "Contents"));
                // Only files directly in the folder are deleted, and subfolders remain. Any
                // exception, such as a missing folder or a locked file, ends the loop, leaves the
                // remaining files in place and logs a single error.
                foreach (FileInfo file in dir.GetFiles())
                {
                    file.Delete();
                }
            }
            catch
            {
                Debug.LogError("Error cleaning .mnk files.");
            }
        }

        private void OnApplicationQuit()
        {
            ClearCachedContentData();
        }

        /// <summary>
        /// Overwritten in Start by the controller found in the loaded home scene.
        /// </summary>
        [SerializeField]
        private HomeController homeController;

        /// <summary>
        /// Overwritten in Start by the controller found in the loaded login scene.
        /// </summary>
        [SerializeField]
        private LoginController loginController;

        [SerializeField]
        private DebugHelper debugHelper;

        [SerializeField]
        private MessageBox messageBox;

        [SerializeField]
        private SessionController session;

        [SerializeField]
        private SplashScreen splashscreen;

        [SerializeField]
        private TermsPopup termsPopup;

        [SerializeField]
        private Waiting waiting;

        private IContentEditor commerceEditor;
        private GameObject commerceEditorRootGameObject;

        private static Commerce instance;

        /// <summary>
        /// Raised by EditorChanged.
        /// </summary>
        public Action OnEditorHasChanges;
        public Func<Content, LitJson.JsonData, Content> OnRequestSetContentData;
        public Func<Content> OnRequestNewContentClass;
        public Action<DataRequestType, Action<System.Collections.Generic.List<string>>> OnRequestData;
        public Action<Transform> OnRequestInitializeEditor;
    }
}
