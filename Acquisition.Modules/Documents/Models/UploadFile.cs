/*
 * Holds one file queued for upload: its bytes, its metadata and its upload-state flags.
 */
using System;

namespace Acquisition.Modules.Documents.Models
{
	public class UploadFile
	{
		public string Filename { get; set; }

		public string FilePath { get; set; }

		public string Size { get; set; }

		public byte[] Bytes { get; set; }

		public bool HasError { get; set; }

		public bool IsUploading { get; set; }

		public bool IsUploaded { get; set; }

		public string Type { get; set; }

		public string Category { get; set; }

		public DateTime Date { get; set; }

		public event EventHandler DidUploadCompleted;

		/// <summary>
		/// The flags change before DidUploadCompleted fires, so handlers see IsUploading false and
		/// IsUploaded true.
		/// </summary>
		public void SetFileCompleted()
		{
			IsUploading = false;
			IsUploaded = true;
			DidUploadCompleted?.Invoke(this, EventArgs.Empty);
		}
	}
}
