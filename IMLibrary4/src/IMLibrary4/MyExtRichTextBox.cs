using System.Windows.Forms;
using RichEditOle;

namespace IMLibrary4
{
    /// <summary>
    /// Rich text box that embeds controls (such as a FileTransmit), files and OLE objects in its
    /// text. Windows only: the embedding goes through user32 and ole32.
    /// </summary>
    public class MyExtRichTextBox : RichTextBox
    {
        private OleObjectInserter oleInserter;

        public MyExtRichTextBox()
        {
            this.oleInserter = new OleObjectInserter(this);
        }

        public void InsertControl(Control ctrl)
        {
            this.oleInserter.InsertControl(ctrl);
        }

        public bool InsertFile(string fName)
        {
            return this.oleInserter.InsertFile(fName);
        }

        public REOBJECT InsertOleObject(IOleObject pOleObj, int tag)
        {
            return this.oleInserter.InsertOleObject(pOleObj, tag);
        }
    }
}
