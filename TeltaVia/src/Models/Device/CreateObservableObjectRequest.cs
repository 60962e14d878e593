/*
 * String-only request payload for creating an object. It combines the object's name, login
 * credentials, phone number and external device id with the CapchaId, CapchaCode, SmsCode and
 * Provider values.
 */
namespace TeltaVia.Models.Device
{
    public class CreateObservableObjectRequest
    {
        public string ObjectId { get; set; }

        public string Name { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string PhoneNumber { get; set; }

        public string ExternalDeviceId { get; set; }

        public string CapchaCode { get; set; }

        public string CapchaId { get; set; }

        public string SmsCode { get; set; }

        public string Provider { get; set; }
    }
}
