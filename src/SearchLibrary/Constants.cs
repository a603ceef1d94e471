namespace SearchLibrary
{
    /// <summary>
    /// Eye positions and capture kinds of StartAutoCapture.
    /// </summary>
    public enum Constants
    {
        NOT_KNOWN = 0,
        RIGHT_SIDE = 1,
        LEFT_SIDE = 2,

        ACQ_SINGLE_ATTEMPT = 1,
        ACQ_MULTIPLE_ATTEMPT = 2,
        /// <summary>
        /// The cropped K3 image.
        /// </summary>
        TICKET = 3,
        /// <summary>
        /// The cropped and masked K7 image with its ISO record.
        /// </summary>
        ISOTYPE = 7
    }
}
