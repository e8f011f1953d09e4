namespace OBTAVEL
{
    /// <summary>
    /// Told by ServiceFade when the screen goes black over a scene and when it clears on the scene
    /// then shown.
    /// </summary>
    public interface IServiceFadeReceiver
    {
        void OnScreenHidden(string scene_name);
        void OnScreenShown(string scene_name);
    }
}
