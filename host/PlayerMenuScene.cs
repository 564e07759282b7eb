using System;
using System.Collections.Generic;
using System.Linq;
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
        /// The main menu: the shipyard and the other screens, the menu bar with the currencies.
        /// </summary>
        private static void PlayerMenu()
        {
            GameObject camera = Camera(typeof(BuildCamera), typeof(BuildCameraController));
            // The camera that draws the canvases: its world is the screen's pixels, as the canvases lay out.
            GameObject uiCamera = Make("UI Camera", null, typeof(Camera));
            uiCamera.GetComponent<Camera>().orthographicSize = 360;
            uiCamera.transform.position = new Vector3(640, 360, -10);
            GameObject canvas = Canvas("Menu");
            GameObject menuObject = Make("PlayerMenu", canvas.transform, typeof(UI.PlayerMenu));
            UI.PlayerMenu menu = menuObject.GetComponent<UI.PlayerMenu>();
            ShipyardScreen(menuObject);
            TechTreeScreen(menuObject);
            FfaScreens(menuObject);
            MenuScreens(menuObject);
            // m_teachTreeButton and m_techTreeButton are the one tech tree button.
            Button techTree = Make<Button>("m_techTreeButton", menuObject.transform);
            Set(menu, "m_teachTreeButton", techTree);
            Set(menu, "m_techTreeButton", techTree);
            Make("DoorOpener", canvas.transform, typeof(DoorOpener));
            GameObject music = Make("Music", null, typeof(Unibill.Demo.MusicStarter));
            Set(music.GetComponent<Unibill.Demo.MusicStarter>(), "m_musicType", Audio.AudioManager.Music.Menu);
            AfterWire(() =>
            {
                OnClick(menu, "m_profileButton", menu.GoToProfile);
                OnClick(menu, "m_shipyardButton", menu.GoToShipyard);
                OnClick(menu, "m_socialButton", menu.GoToSocial);
                OnClick(menu, "m_leaderboardButton", menu.GoToLeaderboards);
                OnClick(menu, "m_teachTreeButton", menu.GoToTechTree);
                OnClick(menu, "m_optionsButton", menu.GoToOptions);
                OnClick(menu, "m_ffaButton", menu.GoToFFA);
            });
            Activate(camera, uiCamera, canvas, music);
        }
    }
}
