/*
 * Applies configured commerce variables to themed objects in loaded scenes. CommerceStart loads
 * the CommerceProjectData asset, scans the first root object of the "CommerceMain" scene, and from
 * then on scans the first root of each scene Unity reports as loaded. Each CommerceThemeGameObject
 * found under that root has its keys looked up in the asset's list, and each key is routed to a
 * change of sprite, color, animator controller or text. The loaded asset is shared state, so
 * CommerceStart must run before GetValueForKey or any scan.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class CommerceUtility
    {
        private static CommerceUtility instance;

        /// <summary>
        /// Created on first access; every later access returns the same instance, and with it the
        /// same loaded configData.
        /// </summary>
        public static CommerceUtility Intance => instance ??
                                                 (instance = new CommerceUtility());

        /// <summary>
        /// Path inside a Resources folder, without extension, passed to Resources.Load; changing it
        /// only takes effect the next time CommerceStart runs.
        /// </summary>
        public string CommerceConfigPath = "Commerce/CommerceVariables";

        private CommerceProjectData configData;

        /// <summary>
        /// Placeholders that ReplaceObjectText swaps for the matching key's string; the match is
        /// case-sensitive, so "{SingularCommerce}" would stay untouched.
        /// </summary>
        private readonly string pluralCommerceKey = "{pluralcommerce}";
        private readonly string singularCommerceKey = "{singularcommerce}";
        private readonly string pluralCollectionKey = "{pluralcollection}";
        private readonly string singularCollectionKey = "{singularcollection}";
        private readonly string professionCommerceKey = "{profession}";
        private readonly string sellerProfessionCommerceKey = "{sellerprofession}";

        public void CommerceStart()
        {
            // Must come first, because the scene scan below reads configData; a missing asset
            // leaves it null, and the first key lookup then throws.
            configData = Resources.Load<CommerceProjectData>(CommerceConfigPath);
            // GetSceneByName finds only loaded scenes, so "CommerceMain" has to be loaded and have
            // at least one root object when CommerceStart runs.
            LoadCommerceObjectsFromScene("CommerceMain");
            // Themes every scene loaded afterwards; CommerceStart itself scans no scene other than
            // "CommerceMain".
            SceneManager.sceneLoaded += OnLevelFinishedLoading; ;
        }

        /// <summary>
        /// Returns a value from the first list entry with this key: a boxed Color for TEXT_COLOR,
        /// the string value for every other key, and string.Empty when no entry matches. Callers
        /// therefore cast by key, and must expect a string even when they ask for TEXT_COLOR.
        /// </summary>
        public object GetValueForKey(CommerceVariableKey key)
        {
            CommerceVariableModel targetVar = configData.CurrentList.FirstOrDefault(var => var.VariableKey == key);
            if (targetVar != null)
            {
                if (key == CommerceVariableKey.SINGULAR_CONTENT_NAME)
                {
                    return targetVar.VariableStringValue;
                }

                if (key == CommerceVariableKey.TEXT_COLOR)
                {
                    return targetVar.VariableColorValue;
                }

                return targetVar.VariableStringValue;
            }

            return string.Empty;
        }

        private void LoadCommerceObjectsFromScene(string sceneName)
        {
            // Only the first root object and its descendants are scanned; objects under other
            // roots of the scene are not themed.
            LoadCommerceConfigurations(SceneManager.GetSceneByName(sceneName).GetRootGameObjects()[0]);
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnLevelFinishedLoading;
        }

        private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
        {
            // The load mode is ignored, so additive loads arrive here too, and each new scene's
            // first root is themed while earlier scenes stay open.
            LoadCommerceConfigurations(scene.GetRootGameObjects()[0]);
        }

        private void LoadCommerceConfigurations(GameObject parentSceneObject)
        {
            System.Collections.Generic.List<CommerceThemeGameObject> listOfCommerceObjects = new System.Collections.Generic.List<CommerceThemeGameObject>();
            // Passing true includes inactive children, so hidden panels are themed before they are
            // shown; the result also includes parentSceneObject itself.
            foreach (Transform child in parentSceneObject.GetComponentsInChildren<Transform>(true))
            {
                CommerceThemeGameObject commerceObjectComponent = child.GetComponent<CommerceThemeGameObject>();
                if (commerceObjectComponent != null)
                {
                    listOfCommerceObjects.Add(commerceObjectComponent);
                }
            }
            // Components are gathered first and themed afterwards. Each object's keys are applied
            // in list order, so when two keys write the same property, the later key wins.
            listOfCommerceObjects.ForEach(commerceObject =>
            {
                GetVariableValueForChildren(commerceObject);
            });
        }

        private void GetVariableValueForChildren(CommerceThemeGameObject commerceObject)
        {
            // Get keys desired by the object
            commerceObject.CommerceVariableKeys.ForEach(objectKey =>
            {
                // If the list holds duplicates, the first entry with this key wins. A key with no
                // entry leaves the object unchanged; the return skips only this key.
                CommerceVariableModel tempVar = configData.CurrentList.FirstOrDefault(var => var.VariableKey == objectKey);

                if (tempVar == null)
                {
                    return;
                }

                // Routes each key to the property it drives; keys not listed fall through to
                // default and change nothing.
                switch (objectKey)
                {
                    case CommerceVariableKey.LOGO_IMAGE_64:
                    case CommerceVariableKey.LOGO_IMAGE_128:
                    case CommerceVariableKey.LOGO_IMAGE_256:
                        // All three logo sizes take the same path; the key only picks which
                        // configured texture is used.
                        ChangeLogoImage(commerceObject, tempVar.VariableTexture2DValue);
                        break;
                    case CommerceVariableKey.PROJECT_NAME:
                        // PROJECT_NAME replaces the whole label, while the keys below only fill
                        // placeholders inside it.
                        ChangeObjectText(commerceObject, tempVar.VariableStringValue);
                        break;
                    case CommerceVariableKey.SINGULAR_CONTENT_NAME:
                    case CommerceVariableKey.PLURAL_CONTENT_NAME:
                    case CommerceVariableKey.PROFESSION:
                    case CommerceVariableKey.SELLER_PROFESSION:
                    case CommerceVariableKey.SINGULAR_COLLECTION_NAME:
                    case CommerceVariableKey.PLURAL_COLLECTION_NAME:
                        ReplaceObjectText(commerceObject, tempVar.VariableStringValue, objectKey);
                        break;
                    case CommerceVariableKey.BACKGROUND_COLOR:
                        ChangeBackgroundColor(commerceObject, tempVar.VariableColorValue);
                        break;
                    case CommerceVariableKey.SUBMIT_ANIMATOR_BUTTON_COLOR:
                    case CommerceVariableKey.REJECT_ANIMATOR_BUTTON_COLOR:
                    case CommerceVariableKey.DEFAULT_ANIMATOR_BUTTON:
                        ChangeButtonAnimators(commerceObject, tempVar.VariableAnimatorValue);
                        break;
                    case CommerceVariableKey.IMAGE_COLOR:
                    case CommerceVariableKey.POPUP_BACKGROUND_COLOR:
                    case CommerceVariableKey.NOTIFICATION_ALERT_COLOR:
                        ChangeImageColors(commerceObject, tempVar.VariableColorValue);
                        break;
                    case CommerceVariableKey.TITLE_COLOR:
                    case CommerceVariableKey.POPUP_TEXT_COLOR:
                        ChangeHeaderColors(commerceObject, tempVar.VariableColorValue);
                        break;
                    case CommerceVariableKey.TEXT_COLOR:
                    case CommerceVariableKey.POPUP_SUBTITLE_FOOTER_COLOR:
                        ChangeObjectColor(commerceObject, tempVar.VariableColorValue);
                        break;
                    default:
                        break;
                }
            });
        }

        private void ChangeLogoImage(CommerceThemeGameObject commerceObject, Texture2D variableTexture)
        {
            Image targetObject = commerceObject.GetComponent<Image>();
            // The sprite covers the whole texture, pivots at its center and maps 100 texture
            // pixels to one world unit; it is created before the Image check.
            Sprite newSpriteLogo = Sprite.Create(variableTexture, new Rect(0.0f, 0.0f, variableTexture.width, variableTexture.height), new Vector2(0.5f, 0.5f), 100.0f);
            if (targetObject != null)
            {
                targetObject.sprite = newSpriteLogo;
                // Keeps the logo's width-to-height ratio inside the Image rect; for example, a
                // 256x128 texture in a square rect fills its full width and half its height.
                targetObject.preserveAspect = true;
            }
        }

        private void ChangeHeaderColors(CommerceThemeGameObject commerceObject, Color variableColor)
        {
            Text targetObject = commerceObject.GetComponent<Text>();
            targetObject.color = variableColor;
        }

        private void ChangeObjectColor(CommerceThemeGameObject commerceObject, Color variableColor)
        {
            Text textObject = commerceObject.GetComponent<Text>();
            Image imageObject = commerceObject.GetComponent<Image>();
            // Text takes precedence: an object carrying both Text and Image only has its text
            // recolored.
            if (textObject != null)
            {
                textObject.color = variableColor; ;
            }
            else if (imageObject != null)
            {
                imageObject.color = variableColor;
            }
        }

        private void ChangeBackgroundColor(CommerceThemeGameObject commerceObject, Color variableColor)
        {
            // A Camera gets its clear background color; any other object is treated as an Image.
            if (commerceObject.GetComponent<Camera>() != null)
            {
                commerceObject.GetComponent<Camera>().backgroundColor = variableColor;
            }
            else
            {
                commerceObject.GetComponent<Image>().color = variableColor;
            }
        }

        private void ChangeButtonAnimators(CommerceThemeGameObject commerceObject, RuntimeAnimatorController variableAnimator)
        {
            Animator animatorObject = commerceObject.gameObject.GetComponent<Animator>();
            // Assigning the controller swaps the button's whole animation set, so its states
            // follow the configured submit, reject or default look.
            animatorObject.runtimeAnimatorController = variableAnimator;
        }

        private void ChangeImageColors(CommerceThemeGameObject commerceObject, Color variableColor)
        {
            Image imageObject = commerceObject.GetComponent<Image>();
            imageObject.color = variableColor;
            // Scrollbar images keep the configured RGB but always get alpha 0.25, so opaque red
            // becomes (1, 0, 0, 0.25); other images keep the configured alpha.
            Color tempColor = imageObject.color;
            if (commerceObject.GetComponent<Scrollbar>() != null)
            {
                tempColor.a = 0.25f;
                imageObject.color = tempColor;
            }
        }

        private void ChangeObjectText(CommerceThemeGameObject commerceObject, string keyText)
        {
            string currentText = commerceObject.GetComponent<Text>().text;
            // The existing text serves as the casing hint: when every character is uppercase, the
            // name is uppercased too. An empty label also passes, because All is true on no
            // elements, while a space or digit fails, so "MY SHOP" keeps the configured casing.
            if (currentText.All(c => char.IsUpper(c)))
            {
                keyText = keyText.ToUpper();
            }
            commerceObject.GetComponent<Text>().text = keyText;
        }

        private void ReplaceObjectText(CommerceThemeGameObject commerceObject, string keyText, CommerceVariableKey commerceVariableKey)
        {
            string currentText = commerceObject.GetComponent<Text>().text;
            // Uppercasing applies only to the inserted value; the rest of the label keeps its own
            // casing.
            if (commerceObject.useCapitalLetters)
            {
                keyText = keyText.ToUpper();
            }

            // Every occurrence of the key's placeholder is replaced: "Buy {singularcommerce}" with
            // "course" gives "Buy course", or "Buy COURSE" with useCapitalLetters. The text is
            // overwritten in place, so a later pass over the same object finds no placeholder and
            // leaves it as it is.
            switch (commerceVariableKey)
            {
                case CommerceVariableKey.SINGULAR_CONTENT_NAME:
                    commerceObject.GetComponent<Text>().text = currentText.Replace(singularCommerceKey, keyText);
                    break;
                case CommerceVariableKey.PLURAL_CONTENT_NAME:
                    commerceObject.GetComponent<Text>().text = currentText.Replace(pluralCommerceKey, keyText);
                    break;
                case CommerceVariableKey.SINGULAR_COLLECTION_NAME:
                    commerceObject.GetComponent<Text>().text = currentText.Replace(singularCollectionKey, keyText);
                    break;
                case CommerceVariableKey.PLURAL_COLLECTION_NAME:
                    commerceObject.GetComponent<Text>().text = currentText.Replace(pluralCollectionKey, keyText);
                    break;
                case CommerceVariableKey.PROFESSION:
                    commerceObject.GetComponent<Text>().text = currentText.Replace(professionCommerceKey, keyText);
                    break;
                case CommerceVariableKey.SELLER_PROFESSION:
                    commerceObject.GetComponent<Text>().text = currentText.Replace(sellerProfessionCommerceKey, keyText);
                    break;
            }
        }

    }
}
