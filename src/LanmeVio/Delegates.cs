namespace LanmeVio
{
    /// <summary>
    /// A preview frame, with its score and detection result.
    /// </summary>
    public delegate void OnFrameRecieve(object sender, NewFrameEventArgs eventArgs);

    /// <summary>
    /// The captured image, raised before the ISO record of the same capture.
    /// </summary>
    public delegate void OnCaptureCompletedImage(object sender, IrisEventArg arg);

    /// <summary>
    /// The ISO iris record of a completed capture.
    /// </summary>
    public delegate void OnCaptureCompletedISO(object sender, byte[] ISO);

    public delegate void OnCaptureTimeout(object sender);
}
