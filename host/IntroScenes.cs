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
        /// The landing screen: Facebook or guest, then the intro's texts, one tap at a time.
        /// </summary>
        private static void IntroScene()
        {
            GameObject canvas = Canvas("Intro");
            GameObject intro = Make("IntroAnimator", canvas.transform, typeof(IntroAnimator), typeof(Animator));
            IntroAnimator animator = intro.GetComponent<IntroAnimator>();
            Animations(intro.GetComponent<Animator>(), ("IntroStart", 1f, "AnimateFirstText"), ("IntroContinueZoom", 1f, "AnimateSecondText"),
                ("IntroContinueStation", 1f, null), ("IntroStationText", 1f, "AnimateThirdText"));
            Set(animator, "m_animator", intro.GetComponent<Animator>());
            Button("facebook", canvas.transform, animator.LoginFB);
            Button("guest", canvas.transform, animator.LoginGuest);
            Button("tap", intro.transform, animator.ContinueIntro);
            Make("DoorOpener", canvas.transform, typeof(DoorOpener));
            GameObject music = Make("Music", null, typeof(Unibill.Demo.MusicStarter));
            Set(music.GetComponent<Unibill.Demo.MusicStarter>(), "m_musicType", Audio.AudioManager.Music.Intro);
            Activate(canvas, music);
        }
    }
}
