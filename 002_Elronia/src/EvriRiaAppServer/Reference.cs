using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace EvriRiaAppServer
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "FileMange", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class FileMange
    {
        [DataMember] public string base64Content { get; set; }
        [DataMember] public string filename { get; set; }
        [DataMember] public int type { get; set; }
        [DataMember] public string username { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "UserList", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class UserList
    {
        [DataMember] public string myphone { get; set; }
        [DataMember] public string phonelist { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "SendSms", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class SendSms
    {
        [DataMember] public string apikey { get; set; }
        [DataMember] public string phone { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "Active", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class Active
    {
        [DataMember] public string apikey { get; set; }
        [DataMember] public string phone { get; set; }
        [DataMember] public string smscode { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "ClientUser", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class ClientUser
    {
        [DataMember] public string errcode { get; set; }
        [DataMember] public string isactive { get; set; }
        [DataMember] public string mail { get; set; }
        [DataMember] public string password { get; set; }
        [DataMember] public string phone { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "UserIsReg", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class UserIsReg
    {
        [DataMember] public string apikey { get; set; }
        [DataMember] public string phone { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "checkuser", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class checkuser
    {
        [DataMember] public string apikey { get; set; }
        [DataMember] public string ownphone { get; set; }
        [DataMember] public localuser[] userarr { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "localuser", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class localuser
    {
        [DataMember] public string nickname { get; set; }
        [DataMember] public string phone { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "checkuserResult", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class checkuserResult
    {
        [DataMember] public string state { get; set; }
        [DataMember] public string[] userarr { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "invitedata", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class invitedata
    {
        [DataMember] public int count { get; set; }
        [DataMember] public string[] userarr { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "roomdata", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class roomdata
    {
        [DataMember] public string apikey { get; set; }
        [DataMember] public string creatphone { get; set; }
        [DataMember] public string roomfaceurl { get; set; }
        [DataMember] public string roomjidstr { get; set; }
        [DataMember] public string roomsubject { get; set; }
        [DataMember] public string[] roomuser { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "friendlist", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class friendlist
    {
        [DataMember] public string state { get; set; }
        [DataMember] public localuser[] userarr { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "roomlist", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class roomlist
    {
        [DataMember] public room[] roomarr { get; set; }
        [DataMember] public string state { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "room", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class room
    {
        [DataMember] public string faceurl { get; set; }
        [DataMember] public string phonenumber { get; set; }
        [DataMember] public string roomjidstr { get; set; }
        [DataMember] public string roomsubject { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "joinroom", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class joinroom
    {
        [DataMember] public string apikey { get; set; }
        [DataMember] public string phonenumber { get; set; }
        [DataMember] public string roomjidstr { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "geturl", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class geturl
    {
        [DataMember] public string apikey { get; set; }
        [DataMember] public string roomjidstr { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "getbarcode", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class getbarcode
    {
        [DataMember] public string apikey { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "AllowLogin", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class AllowLogin
    {
        [DataMember] public string apikey { get; set; }
        [DataMember] public string anonymous_id { get; set; }
        [DataMember] public string user_id { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "urldata", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class urldata
    {
        [DataMember] public string faceurl { get; set; }
        [DataMember] public string state { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "roomactiondata", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class roomactiondata
    {
        [DataMember] public int action { get; set; }
        [DataMember] public string apikey { get; set; }
        [DataMember] public string roomjidstr { get; set; }
        [DataMember] public string[] userarr { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "roomactionresult", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class roomactionresult
    {
        [DataMember] public string state { get; set; }
        [DataMember] public string[] userarr { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "emaildata", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class emaildata
    {
        [DataMember] public string action { get; set; }
        [DataMember] public string apikey { get; set; }
        [DataMember] public string[] email { get; set; }
        [DataMember] public string username { get; set; }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "emailresult", Namespace = "http://schemas.datacontract.org/2004/07/EvriRiaAppServer")]
    public class emailresult
    {
        [DataMember] public string[] failedemail { get; set; }
        [DataMember] public string state { get; set; }
    }
}
