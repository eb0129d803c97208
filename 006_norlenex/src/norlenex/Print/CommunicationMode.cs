namespace norlenex.Print
{
    public enum CommunicationMode
    {
        /// <summary>
        /// USB is 0, and members are numbered by order, so append new ones last.
        /// </summary>
        USB,
        TCP,
        UDP,
        /// <summary>
        /// The editor's (010) choice between USB and network cable.
        /// </summary>
        NetworkCable
    }
}
