/*
 * Gathers recipients and attachments in two lists. SendMailPopup copies the lists into unmanaged
 * arrays, passes them with the message to MAPISendMail, and frees the arrays in a finally block
 * whatever the outcome. The flags let the mail program log on if needed and show its compose
 * window, so the user sends or cancels the message there. A send does not clear the lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Locking.Net
{
    /// <summary>
    /// Simple MAPI (MAPI32.DLL MAPISendMail): opens the default mail program's compose window
    /// with the recipients, text and attachments filled in.
    /// </summary>
    internal class MAPI
    {
        const int MAPI_TO = 1, MAPI_CC = 2, MAPI_LOGON_UI = 0x1, MAPI_DIALOG = 0x8, MAPI_USER_ABORT = 1;
        readonly List<MapiRecipDesc> mRecipients = [];
        readonly List<MapiFileDesc> mFiles = [];

        public void AddRecipientTo(string email) => mRecipients.Add(new MapiRecipDesc { RecipClass = MAPI_TO, Name = email, Address = "SMTP:" + email });
        public void AddRecipientCC(string email) => mRecipients.Add(new MapiRecipDesc { RecipClass = MAPI_CC, Name = email, Address = "SMTP:" + email });
        /// <summary>
        /// Position -1 ties the attachment to no place in the text; FileName is the name shown,
        /// without the folder.
        /// </summary>
        public void AddAttachment(string path) => mFiles.Add(new MapiFileDesc { Position = -1, PathName = path, FileName = Path.GetFileName(path) });

        /// <summary>
        /// Returns "" once the mail program has taken the message, else why it did not.
        /// </summary>
        public string SendMailPopup(string subject, string body, nint hwnd)
        {
            var msg = new MapiMessage { Subject = subject, NoteText = body, RecipCount = mRecipients.Count, FileCount = mFiles.Count };
            msg.Recips = ToPtr(mRecipients);
            msg.Files = ToPtr(mFiles);
            try
            {
                // MapiMessage is a class, so it is passed as a pointer to its fields. DIALOG opens
                // the compose window rather than sending at once, and LOGON_UI lets the mail
                // program ask for a profile.
                int err = MAPISendMail(0, hwnd, msg, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                return err == 0 ? "" : err == MAPI_USER_ABORT ? "E-mail cancelled" : "E-mail failed (MAPI error " + err + ")";
            }
            catch (Exception ex) { return "E-mail failed: " + ex.Message; }
            finally { Free<MapiRecipDesc>(msg.Recips, mRecipients.Count); Free<MapiFileDesc>(msg.Files, mFiles.Count); }
        }

        static nint ToPtr<T>(List<T> items)
        {
            // An empty list gives a null pointer, which Free skips.
            if (items.Count == 0) return 0;
            int size = Marshal.SizeOf<T>();
            nint p = Marshal.AllocHGlobal(size * items.Count);
            // Items lie back to back, item i at p + i * size. StructureToPtr allocates each ANSI
            // string, which is why Free destroys every item before freeing the block.
            for (int i = 0; i < items.Count; i++) Marshal.StructureToPtr(items[i], p + i * size, false);
            return p;
        }

        static void Free<T>(nint p, int count)
        {
            if (p == 0) return;
            for (int i = 0; i < count; i++) Marshal.DestroyStructure<T>(p + i * Marshal.SizeOf<T>());
            Marshal.FreeHGlobal(p);
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        static extern int MAPISendMail(nint session, nint hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// Sequential layout: the field order must match the native message structure the DLL
        /// reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        class MapiMessage
        {
            public int Reserved;
            public string Subject, NoteText, MessageType, DateReceived, ConversationID;
            public int Flags;
            public nint Originator;
            public int RecipCount;
            public nint Recips;
            public int FileCount;
            public nint Files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct MapiRecipDesc
        {
            public int Reserved, RecipClass;
            public string Name, Address;
            public int EIDSize;
            public nint EntryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct MapiFileDesc
        {
            public int Reserved, Flags, Position;
            public string PathName, FileName;
            public nint FileType;
        }
    }
}
