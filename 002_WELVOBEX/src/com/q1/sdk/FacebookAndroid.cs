/*
 * Forwards analytics event calls to a Java class as static method calls through Unity's Android
 * JNI bridge. Init must be called first. It resolves the Java class and sets the ready flag only
 * if that lookup does not throw. Until then every Log method returns without doing anything. Each
 * Log method catches any exception from its Java call and writes it to the Unity log, so failures
 * never reach the caller.
 */
using System;
using UnityEngine;

namespace com.q1.sdk
{
    public class FacebookAndroid
    {
        /// <summary>
        /// Becomes true only after the class lookup succeeds. A failed Init leaves it false, so the
        /// Log methods stay no-ops.
        /// </summary>
        private static bool s_isInit = false;
        private static AndroidJavaClass j_FbEventsLogger = null;

        public FacebookAndroid()
        {
        }

        public static void Init()
        {
            try {
                // A repeated Init replaces the stored class reference with a new one.
                j_FbEventsLogger = new AndroidJavaClass("com.q1.sdk.FbEventsLogger");
                s_isInit = true;
            }
            catch (Exception e) {
                Debug.LogError(e.ToString());
            }
        }

        private static AndroidJavaObject GetUnityContext()
        {
            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // Reads the static currentActivity field of Unity's player class, making a new class
            // wrapper on each call.
            AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
            return activity;
        }

        public static void LogCustomEvent(string key, string value)
        {
            if (s_isInit) {
                try {
                    // The Java side must have a static logCustomEvent taking two strings. A
                    // missing or mismatched method throws here and is only logged.
                    j_FbEventsLogger.CallStatic("logCustomEvent", key, value);
                }
                catch (Exception e) {
                    Debug.LogError(e.ToString());
                }
            }
        }

        public static void LogAchieveLevelEvent(string level)
        {
            if (s_isInit) {
                try {
                    j_FbEventsLogger.CallStatic("logAchieveLevelEvent", level);
                }
                catch (Exception e) {
                    Debug.LogError(e.ToString());
                }
            }
        }

        public static void LogCompleteRegistrationEvent(string registrationMethod)
        {
            if (s_isInit) {
                try {
                    j_FbEventsLogger.CallStatic("logCompleteRegistrationEvent", registrationMethod);
                }
                catch (Exception e) {
                    Debug.LogError(e.ToString());
                }
            }
        }

        public static void LogCompleteTutorialEvent(string contentData, string contentId, bool success)
        {
            if (s_isInit) {
                try {
                    // The bool reaches Java as a primitive boolean, so the Java method must accept
                    // (String, String, boolean).
                    j_FbEventsLogger.CallStatic("logCompleteTutorialEvent", contentData, contentId, success);
                }
                catch (Exception e) {
                    Debug.LogError(e.ToString());
                }
            }
        }

        public static void LogUnlockAchievementEvent(string description)
        {
            if (s_isInit) {
                try {
                    j_FbEventsLogger.CallStatic("logUnlockAchievementEvent", description);
                }
                catch (Exception e) {
                    Debug.LogError(e.ToString());
                }
            }
        }
    }
}
