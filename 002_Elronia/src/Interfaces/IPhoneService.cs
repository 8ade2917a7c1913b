/*
 * Exposes cellular state through nullable flags that may have no value, along with the ICC, MCC
 * and MNC codes, and dials numbers or sends SMS when CanSendSMS allows it.
 */
namespace Elronia.Interfaces
{
    public interface IPhoneService
    {
        string CellularProvider { get; }

        bool? IsCellularDataEnabled { get; }

        bool? IsCellularDataRoamingEnabled { get; }

        bool? IsNetworkAvailable { get; }

        string ICC { get; }

        string MCC { get; }

        string MNC { get; }

        bool CanSendSMS { get; }

        void DialNumber(string number);

        void SendSMS(string to, string body);
    }
}
