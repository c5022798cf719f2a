/*
 * Tests for the SDK wrappers. Android calls are checked through the AndroidJavaObject.calls log,
 * whose entries read "[Android] class.method(args)". They cover how the Q1SDK singleton starts up
 * and forwards later calls, how Q1Helper runs queued work on the game thread in the next frame,
 * how FacebookAndroid holds back events until Init, and how MultiKeyDictionary's indexer works.
 * Each test resets the host before it starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using com.q1.sdk;
using UnityEngine;
using Utils;
using WELVOBEX;
using Xunit;

public class SdkTests
{
    /// <summary>
    /// The shared call log; tests clear it before the calls they check.
    /// </summary>
    static List<string> Calls { get { return AndroidJavaObject.calls; } }

    [Fact]
    public void Q1SdkInstanceStartsTheSdkOnFirstUseAndForwardsLaterCalls()
    {
        TestHost.Reset();
        // Instance is set once per process (AssetsUpdator may have used it first): start from no instance.
        typeof(Q1SDK).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Calls.Clear();
        // The expected values are taken from the same game_config the SDK reads, so the asserts
        // follow its settings.
        var config = JsonUtility.FromJson<Q1SDK.JsonInfo>(File.ReadAllText(Path.Combine(Application.dataPath, "Resources", "game_config.json")));
        // Without game_config the first use gives no instance, and the next use starts again.
        string dataPath = Application.dataPath;
        Application.dataPath = Application.persistentDataPath;
        Assert.Null(Q1SDK.Instance);
        Application.dataPath = dataPath;
        // Drops any calls made by the failed attempt.
        Calls.Clear();

        IQ1SDK sdk = Q1SDK.Instance;

        Assert.IsType<Q1SDK_Android>(sdk);
        // Later uses return the same instance.
        Assert.Same(sdk, Q1SDK.Instance);
        Assert.Contains("[Android] com.q1.sdk.Q1SDK.init()", Calls);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<Q1Helper>());
        Assert.Equal("[Android] com.q1.sdk.Q1SDK.setDebug(" + config.ENABLE_Q1_DEBUG_MODE.ToString().ToLowerInvariant() + ")", Calls.Last(c => c.Contains(".setDebug(")));
        // ThinkingData is set up only for channels 2118002 and 2118003.
        bool thinkingData = config.CHANNEL_ID == 2118002 || config.CHANNEL_ID == 2118003;
        Assert.Equal(thinkingData, Calls.Any(c => c.Contains(".initThinkingData(")));
        // userSetOnce is the last start-up call; it carries the channel id and empty strings for
        // the other fields.
        Assert.Equal("[Android] com.q1.sdk.Q1SDK.userSetOnce({\"first_pid\":" + config.CHANNEL_ID
            + ",\"first_pid_name\":\"\",\"first_radid\":\"\",\"first_rsid\":\"\"})", Calls.Last());

        Calls.Clear();
        Q1SDK.Instance.TrackEvent("login", "{\"level\":3}");
        Q1SDK.Instance.StartEvent("updateBegin", "ver=1");
        Q1SDK.Instance.SetSuperProperties("{\"system_memory_size\":4096}");
        Assert.Equal(new[] {
            "[Android] com.q1.sdk.Q1SDK.trackEvent(login, {\"level\":3})",
            "[Android] com.q1.sdk.Q1SDK.startEvent(updateBegin, ver=1)",
            "[Android] com.q1.sdk.Q1SDK.setSuperProperties({\"system_memory_size\":4096})" }, Calls);
    }

    [Fact]
    public void Q1HelperRunsQueuedActionsOnTheGameThreadInTheNextFrame()
    {
        TestHost.Reset();
        var ran = new List<string>();
        // The queue has no game-thread target yet; the result shows this action never runs.
        Q1Helper.RunOnGameThread(() => ran.Add("before CreateObject"));
        Q1Helper.CreateObject();
        int gameThread = Thread.CurrentThread.ManagedThreadId;
        var worker = new Thread(() =>
        {
            // The throwing action does not stop the next action queued after it.
            Q1Helper.RunOnGameThread(() => { throw new InvalidOperationException("callback failed"); });
            Q1Helper.RunOnGameThread(() => ran.Add(Thread.CurrentThread.ManagedThreadId == gameThread ? "game thread" : "other thread"));
        });
        worker.Start();
        worker.Join();
        // Nothing runs on the worker thread; the queue waits for a frame.
        Assert.Empty(ran);

        EngineLoop.Step();

        Assert.Equal(new[] { "game thread" }, ran);
    }

    [Fact]
    public void FacebookAndroidSendsEventsOnlyAfterInit()
    {
        TestHost.Reset();
        Calls.Clear();
        // Before Init, events are dropped and not logged.
        FacebookAndroid.LogCustomEvent("before", "init");
        Assert.Empty(Calls);

        FacebookAndroid.Init();
        FacebookAndroid.LogCustomEvent("stage", "3-1");
        FacebookAndroid.LogAchieveLevelEvent("12");
        FacebookAndroid.LogCompleteRegistrationEvent("email");
        FacebookAndroid.LogCompleteTutorialEvent("intro", "t1", true);
        FacebookAndroid.LogUnlockAchievementEvent("first win");

        const string logger = "[Android] com.q1.sdk.FbEventsLogger.";
        Assert.Equal(new[] {
            logger + "logCustomEvent(stage, 3-1)",
            logger + "logAchieveLevelEvent(12)",
            logger + "logCompleteRegistrationEvent(email)",
            logger + "logCompleteTutorialEvent(intro, t1, true)",
            logger + "logUnlockAchievementEvent(first win)" }, Calls);
    }

    [Fact]
    public void MultiKeyDictionaryIndexerAddsInnerDictionaryAndContainsKeyChecksBothLevels()
    {
        var dict = new MultiKeyDictionary<string, int, string>();
        Assert.False(dict.ContainsKey("hero", 1));
        Assert.Empty(dict);

        // Reading the missing outer key creates its inner dictionary, which this line then fills.
        dict["hero"][1] = "sword";

        Assert.True(dict.ContainsKey("hero"));
        Assert.True(dict.ContainsKey("hero", 1));
        Assert.False(dict.ContainsKey("hero", 2));
        Assert.False(dict.ContainsKey("boss", 1));
        // Just reading dict["boss"] adds an empty inner dictionary, so the outer key exists
        // afterwards while the pair check is still false.
        Assert.Empty(dict["boss"]);
        Assert.True(dict.ContainsKey("boss"));
    }
}
