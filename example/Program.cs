// A sending and a receiving FileTransmit for one file in one window, against the stand-in server
// (stubs/FileServer) at 127.0.0.1. Usage: FileTransmitExample <file> [port, 8000 by default]
using System;
using System.Net;
using System.Windows.Forms;
using IMLibrary4;
using IMLibrary4.Controls;
using IMLibrary4.Net;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        IPEndPoint server = new IPEndPoint(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 8000);
        p2pFileClient sender = new p2pFileClient(server, args[0]);
        // The receiving side gets only the sender's descriptive fields. MD5 is the key the file
        // server stores files under.
        TFileInfo info = new TFileInfo { Name = sender.TFileInfo.Name, Length = sender.TFileInfo.Length, MD5 = sender.TFileInfo.MD5, Extension = sender.TFileInfo.Extension };

        // The same two names are swapped for the other end, so each control sees the other as its
        // peer.
        FileTransmit sending = new FileTransmit("alice", "bob", server);
        FileTransmit receiving = new FileTransmit("bob", "alice", server);
        sending.P2PFileTransmit = sender;
        receiving.P2PFileTransmit = new p2pFileClient(server, info);
        sending.OfflineFile += s => Console.WriteLine("Sending offline to the server: " + args[0]);
        sending.fileTransmitted += s => Console.WriteLine("Sent: " + args[0]);
        receiving.fileTransmitted += s => Console.WriteLine("Received: " + receiving.TFileInfo.fullName);
        sending.fileTransmitCancel += s => Console.WriteLine("Sending cancelled");
        receiving.fileTransmitCancel += s => Console.WriteLine("Receiving cancelled");
        // The sender is started before the window exists, so the receiving control already has a
        // file to offer when it is first shown.
        sender.Start(true);

        FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true };
        panel.Controls.Add(sending);
        panel.Controls.Add(receiving);
        Form form = new Form { Text = "FileTransmit", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
        form.Controls.Add(panel);
        // Blocks until the form closes, while the console handlers above report the transfer.
        Application.Run(form);
    }
}
