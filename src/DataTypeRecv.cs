namespace FalloutClient
{
    /// <summary>
    /// Received types are single bytes, so None at 256 can never match a received value and marks
    /// the idle state. CharTaken and CharAvail are followed by a one-byte character index.
    /// </summary>
    enum DataTypeRecv
    {
        /// <summary>
        /// Indicates 256-color frame.
        /// </summary>
        Screen = 0,
        /// <summary>
        /// This client will recieve turn.
        /// Mouse changes will be transmitted.
        /// </summary>
        BeginTurn = 1,
        /// <summary>
        /// The client's turn is complete.
        /// Mouse changed will be no longer transmitted.
        /// </summary>
        EndTurn = 2,
        CharTaken = 3,
        CharAvail = 4,
        CompressedScreen = 5,
        CompressedPalette = 6,

        /// <summary>
        /// No more data will be sent.
        /// </summary>
        Exit = 254,
        /// <summary>
        /// No data expected.
        /// </summary>
        None = 256
    }
}
