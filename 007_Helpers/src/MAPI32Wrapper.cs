/*
 * Builds a Simple MAPI message from a subject, a body and the collected attachment paths, and
 * passes it to MAPISendMail so that the default mail client opens a compose window. Attachments
 * build up through AddAttachment. SendMailPopup copies them into an unmanaged array of
 * MapiFileDesc that exists only for the length of the call and is freed afterwards. The list is
 * never cleared, so a second SendMailPopup on the same instance attaches the same files again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Helpers
{
    /// <summary>
    /// Opens the default mail program through Windows' Simple MAPI (MAPI32.DLL) with a new mail
    /// that carries the added attachments.
    /// </summary>
    public class MAPI32Wrapper
    {
        #region MAPI interop

        /// <summary>
        /// LOGON_UI lets the mail client show its logon if it needs one. DIALOG makes it show the
        /// compose window instead of sending at once.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;

        /// <summary>
        /// The field order and types follow the native MapiMessage structure. Sequential ANSI
        /// layout is needed because the marshaller copies the fields in order and turns each string
        /// into an ANSI char pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        /// <summary>
        /// The same layout rule applies to the native MapiFileDesc. The type pointer is left zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        #endregion MAPI interop

        /// <summary>
        /// Holds the attachment paths in the order they were added.
        /// </summary>
        private readonly List<string> m_lstAttachments = new List<string>();

        /// <summary>
        /// Adds a file to attach to the mail.
        /// </summary>
        public void AddAttachment(string strAttachmentFileName)
        {
            m_lstAttachments.Add(strAttachmentFileName);
        }

        /// <summary>
        /// Shows the mail dialog of the default mail program. Returns the MAPI result (0 = success).
        /// </summary>
        public int SendMailPopup(string strSubject, string strBody)
        {
            MapiMessage message = new MapiMessage
            {
                subject = strSubject,
                noteText = strBody
            };

            // The unmanaged size of one file descriptor, used as the stride between array
            // elements.
            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            IntPtr ptrFiles = IntPtr.Zero;

            try
            {
                if (m_lstAttachments.Count > 0)
                {
                    // A single block holds all descriptors; message.files points at its start.
                    ptrFiles = Marshal.AllocHGlobal(size * m_lstAttachments.Count);

                    for (int i = 0; i < m_lstAttachments.Count; i++)
                    {
                        // A position of -1 tells MAPI not to place the attachment inside the body
                        // text. The name is the file part of the path, so "C:\out\report.pdf"
                        // shows as "report.pdf".
                        MapiFileDesc fileDesc = new MapiFileDesc
                        {
                            position = -1,
                            path = m_lstAttachments[i],
                            name = Path.GetFileName(m_lstAttachments[i])
                        };
                        // Element i lies at ptrFiles + i * size; the third attachment, for
                        // example, starts at ptrFiles + 2 * size. fDeleteOld is false because the
                        // block is freshly allocated and holds nothing to free.
                        Marshal.StructureToPtr(fileDesc, new IntPtr(ptrFiles.ToInt64() + i * size), false);
                    }

                    message.files = ptrFiles;
                    message.fileCount = m_lstAttachments.Count;
                }

                // A zero session and a zero window handle make MAPI use a temporary session with
                // no parent window. The MAPI return code is passed to the caller unchanged.
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally
            {
                // DestroyStructure frees the ANSI strings that StructureToPtr allocated for each
                // element, and then the block itself is freed. This also runs when MAPISendMail
                // throws.
                if (ptrFiles != IntPtr.Zero)
                {
                    for (int i = 0; i < m_lstAttachments.Count; i++)
                    {
                        Marshal.DestroyStructure(new IntPtr(ptrFiles.ToInt64() + i * size), typeof(MapiFileDesc));
                    }
                    Marshal.FreeHGlobal(ptrFiles);
                }
            }
        }
    }
}
