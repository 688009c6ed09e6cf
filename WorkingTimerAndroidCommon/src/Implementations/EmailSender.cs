/*
 * Opens the system share chooser to send one file. The file goes in as a file URI stream, always
 * labelled with the image/png type whatever its real content.
 */
using System;
using Android.Content;
using Android.Net;
using Firebase.Analytics;
using Java.IO;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.AndroidCommon.Implementations {
    public class EmailSender : IEmailSender {
        private Android.Content.Context _context;

        public EmailSender(Android.Content.Context context) {
            _context = context;
        }

        public void SendEmailWithFile(string filePath) {
            Android.Net.Uri uri = Android.Net.Uri.FromFile(new File(filePath));
            Intent intent = new Intent(Intent.ActionSend);
            intent.SetType("image/png");
            intent.PutExtra(Intent.ExtraStream, uri);
            // The chooser lists every app that accepts the send intent, not only email apps.
            _context.StartActivity(Intent.CreateChooser(intent, "Email:"));
        }
    }
}
