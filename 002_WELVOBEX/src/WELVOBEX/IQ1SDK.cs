namespace WELVOBEX
{
    /// <summary>
    /// The Q1 SDK calls the game makes through Q1SDK.Instance: start-up, ThinkingData analytics and events.
    /// </summary>
    public interface IQ1SDK
    {
        void SetDebug(bool debug);
        bool Init();
        void InitThinkingDate(string appId, string url);
        string GetRadid();
        string GetRsid();
        void UserSetOnce(string json);
        void SetSuperProperties(string json);
        void StartEvent(string action, string msg);
        void TrackEvent(string eventName, string json);
    }
}
