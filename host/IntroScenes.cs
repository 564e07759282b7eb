/*
 * Builds the landing intro scene, the nickname prompt scene and the first-time flow's tutorial
 * speech boxes. Each scene puts its objects under a canvas, sets private fields by name through
 * Wiring's Set and turns everything on last with Activate. The intro's buttons and Animator clip
 * events call into IntroAnimator. The two gender buttons each hold the other as their pair. The
 * speech boxes are hidden prefabs built from JSON nodes and stored on the FirstTimeFlow passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UI;
using UI.Popup;
using static Host.Wiring;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The landing screen: Facebook or guest, then the intro's texts, one tap at a time.
        /// </summary>
        private static void IntroScene()
        {
            GameObject canvas = Canvas("Intro");
            GameObject intro = Make("IntroAnimator", canvas.transform, typeof(IntroAnimator), typeof(Animator));
            IntroAnimator animator = intro.GetComponent<IntroAnimator>();
            // Each tuple gives a clip name, a length in seconds and the IntroAnimator method the
            // clip calls; null, as for IntroContinueStation, means that clip calls nothing.
            Animations(intro.GetComponent<Animator>(), ("IntroStart", 1f, "AnimateFirstText"), ("IntroContinueZoom", 1f, "AnimateSecondText"),
                ("IntroContinueStation", 1f, null), ("IntroStationText", 1f, "AnimateThirdText"));
            Set(animator, "m_animator", intro.GetComponent<Animator>());
            Button("facebook", canvas.transform, animator.LoginFB);
            Button("guest", canvas.transform, animator.LoginGuest);
            // The tap prompt is the button that goes on: hidden until a login starts the intro.
            Button tap = Button("tap", intro.transform, animator.ContinueIntro);
            // The tap button gets its own Animator here, and that Animator is what the
            // IntroAnimator holds as m_tapToContinue.
            Set(animator, "m_tapToContinue", tap.gameObject.AddComponent<Animator>());
            Make("DoorOpener", canvas.transform, typeof(DoorOpener));
            GameObject music = Make("Music", null, typeof(Unibill.Demo.MusicStarter));
            Set(music.GetComponent<Unibill.Demo.MusicStarter>(), "m_musicType", Audio.AudioManager.Music.Intro);
            Activate(canvas, music);
        }

        /// <summary>
        /// The nickname prompt: a name, a gender (which turns the portraits), confirm.
        /// </summary>
        private static void NamePrompt()
        {
            GameObject canvas = Canvas("NamePrompt");
            NicknamePrompt prompt = Make<NicknamePrompt>("NicknamePrompt", canvas.transform);
            Set(prompt, "m_promptWindow", Make("name", prompt.transform, typeof(Image), typeof(InputField)));
            Set(prompt, "m_confirmButton", Button("confirm", prompt.transform, prompt.TryName).gameObject);
            Make("Portraits", canvas.transform, typeof(PortraitSelector));
            NamePromptGenderButton male = GenderButton("male", canvas.transform, PlayerData.Genders.Male);
            NamePromptGenderButton female = GenderButton("female", canvas.transform, PlayerData.Genders.Female);
            // The pairs can only be set once both buttons exist, so each is assigned after the
            // second GenderButton call.
            Set(male, "m_pair", female);
            Set(female, "m_pair", male);
            Make("DoorOpener", canvas.transform, typeof(DoorOpener));
            Activate(canvas);
        }

        /// <summary>
        /// Adds an Image and a Button to a new NamePromptGenderButton's object, so a click calls
        /// Choose. It also stores the gender and the same Image in the button's fields.
        /// </summary>
        private static NamePromptGenderButton GenderButton(string name, Transform parent, PlayerData.Genders gender)
        {
            NamePromptGenderButton button = Make<NamePromptGenderButton>(name, parent);
            button.gameObject.AddComponent<Image>();
            button.gameObject.AddComponent<Button>().onClick.AddListener(button.Choose);
            Set(button, "m_gender", gender);
            Set(button, "m_image", button.GetComponent<Image>());
            return button;
        }

        /// <summary>
        /// The first-time flow's speech boxes, one prefab per style. They type their text when the
        /// "Show" clip ends; the others let the pointer through, a blocking one closes when tapped
        /// ("next").
        /// </summary>
        private static void TutorialPopups(FirstTimeFlow flow)
        {
            string[] fields = { "m_popupPrefab", "m_topPopupPrefab", "m_bottomPopupPrefab", "m_middlePopupPrefab", "m_cigarPopupPrefab", "m_cigar2PopupPrefab" };
            string[] names = { "Tutorial", "TutorialTop", "TutorialBottom", "TutorialMiddle", "TutorialCigar", "TutorialCigar2" };
            for (int i = 0; i < fields.Length; i++)
            {
                // With the names below, indices 0, 4 and 5 (Tutorial, TutorialCigar,
                // TutorialCigar2) are blocking, and 1 to 3 (Top, Bottom, Middle) are not.
                bool blocking = i == 0 || i >= 4;
                // The text child has raycastTarget off, so the text itself never catches a tap.
                JArray children = new JArray(new JObject { ["name"] = "tutorial", ["components"] = new JArray(new JObject { ["type"] = "UnityEngine.UI.Text", ["fields"] = new JObject { ["raycastTarget"] = false } }) });
                if (blocking)
                {
                    // A blocking box takes every tap on the screen.
                    children.Add(new JObject { ["name"] = "next", ["components"] = new JArray(new JObject { ["type"] = "RectTransform", ["fields"] = new JObject { ["sizeDelta"] = new JArray(1280, 720) } },
                        new JObject { ["type"] = "UnityEngine.UI.Image" }, new JObject { ["type"] = "UnityEngine.UI.Button" }) });
                }
                // TutorialPopup's fields are given as paths: m_text as the child "tutorial", and
                // m_animator as ".", the popup's own object.
                JObject json = new JObject
                {
                    ["name"] = names[i],
                    ["components"] = new JArray(new JObject { ["type"] = "RectTransform" }, new JObject { ["type"] = "UnityEngine.Animator" },
                        new JObject { ["type"] = "UI.Popup.TutorialPopup", ["fields"] = new JObject { ["m_text"] = "tutorial", ["m_animator"] = "." } }),
                    ["children"] = children
                };
                TutorialPopup popup = EngineHost.BuildAsset(json).GetComponent<TutorialPopup>();
                // Show lasts 0.3 s and calls AnimateText, which types the text. Hide lasts 0.45 s
                // and calls nothing.
                Animations(popup.GetComponent<Animator>(), ("Show", 0.3f, "AnimateText"), ("Hide", 0.45f, null));
                if (blocking)
                {
                    // Only blocking boxes have a "next" child, so Find is guarded by the same
                    // flag; on other boxes it would return null.
                    popup.transform.Find("next").GetComponent<Button>().onClick.AddListener(popup.Close);
                }
                Wire(popup.gameObject);
                // fields and names are parallel arrays indexed by i, so they must stay the same
                // length and in the same order.
                Set(flow, fields[i], popup);
            }
        }
    }
}
