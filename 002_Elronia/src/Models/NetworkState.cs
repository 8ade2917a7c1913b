namespace Elronia.Models
{
    //These entities are for the chat database
    public enum NetworkState
    {
        /// <summary>
        /// Zero default means no network state recorded for the message.
        /// </summary>
        Null = 0,
        Unsent,          //This means the message will be resent when it's online
        SentToServer,    //Not used until the server is ready 
        ReceivedByServer,//Not used until the server is ready 
        ReceivedByUser,  //Not used until the server is ready ,also means this message has been resent successfully 
        NetworkError,    //Not used until the server is ready 
        // A sent message read back from the server's archive: the server has it.
        Delivered = ReceivedByServer,
        Online = ReceivedByServer
    }
}
