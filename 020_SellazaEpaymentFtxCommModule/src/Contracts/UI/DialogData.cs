/*
 * Mutable dialog state with state, login step, dialog text, TAN, remark and info; the constructor
 * calls SetDefault, so a new instance starts at State -1.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.UI
{
    public class DialogData
    {
        /// <summary>
        /// State and LoginStep are nullable, but SetDefault puts State at -1 rather than null while
        /// LoginStep goes back to null.
        /// </summary>
        private int? _state;
        private string _remark;
        private int? _loginStep;
        private string _dialogText;
        private string _tan;
        private string _info;

        public int? State
        {
            get { return _state; }
            set { _state = value; }
        }

        public string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }

        public int? LoginStep
        {
            get { return _loginStep; }
            set { _loginStep = value; }
        }

        public string DialogText
        {
            get { return _dialogText; }
            set { _dialogText = value; }
        }

        public string Tan
        {
            get { return _tan; }
            set { _tan = value; }
        }

        public string Info
        {
            get { return _info; }
            set { _info = value; }
        }

        public DialogData()
        {
            SetDefault();
        }

        /// <summary>
        /// Resets everything except Info, which keeps its value across resets, so an instance
        /// reused after SetDefault still shows the old info text.
        /// </summary>
        public void SetDefault()
        {
            _state = -1;
            _remark = null;
            _dialogText = null;
            _tan = null;
            _loginStep = null;
        }

    }
}
