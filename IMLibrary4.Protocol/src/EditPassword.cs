/*
 * A password-change message that adds new and old password strings to the fields inherited from
 * Element.
 */
namespace IMLibrary4.Protocol
{
    public class EditPassword:Element
    {
        private string _NewPassword;
        public string NewPassword
        {
            get { return _NewPassword; }
            set { _NewPassword = value; }
        }

        private string _OldPassword;
        public string OldPassword
        {
            get { return _OldPassword; }
            set { _OldPassword = value; }
        }
    }
}
