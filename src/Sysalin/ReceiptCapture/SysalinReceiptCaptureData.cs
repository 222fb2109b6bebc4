/*
 * Holds the receipt capture data that comes from the server and turns a filled receipt into a
 * multipart form. ReceiptCaptureInitData reads the book and category lists and the upload URL.
 * ReceiptCaptureData starts with marker defaults, so GetUploadForm sends only the fields that were
 * set.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace Sysalin.ReceiptCapture
{
	public class BookData
	{
		public string Uuid;

		public string Label;

		public string Category;

		public BookData(JSONNode node)
		{
			if (node.HasKey("uuid"))
			{
				Uuid = node["uuid"].Value;
			}
			if (node.HasKey("label"))
			{
				Label = node["label"].Value;
			}
			if (node.HasKey("category"))
			{
				Category = node["category"].Value;
			}
		}
	}
	public class CategoryData
	{
		public string Label;

		public string Code;

		public CategoryData(JSONNode node)
		{
			if (node.HasKey("label"))
			{
				Label = node["label"].Value;
			}
			if (node.HasKey("code"))
			{
				Code = node["code"].Value;
			}
		}
	}
	public class ReceiptCaptureData
	{
		public string ParentUuid = string.Empty;

		public string Category = string.Empty;

		public string Label = string.Empty;

		/// <summary>
		/// DateTime.MinValue means no date, and GetUploadForm then leaves out itemDate.
		/// </summary>
		public System.DateTime ItemDate = System.DateTime.MinValue;

		/// <summary>
		/// -1 marks an amount that was not entered; Credit and Debit are sent only when they differ
		/// from it.
		/// </summary>
		public double Credit = -1.0;

		public double Debit = -1.0;

		public string Note = string.Empty;

		public Texture2D ImageToUpload;

		public List<IMultipartFormSection> GetUploadForm()
		{
			List<IMultipartFormSection> list = new List<IMultipartFormSection>();
			if (!string.IsNullOrWhiteSpace(ParentUuid))
			{
				list.Add(new MultipartFormDataSection("parentUuid", ParentUuid));
			}
			if (!string.IsNullOrWhiteSpace(Category))
			{
				list.Add(new MultipartFormDataSection("category", Category));
			}
			if (!string.IsNullOrWhiteSpace(Label))
			{
				list.Add(new MultipartFormDataSection("name", Label));
			}
			if (ItemDate != System.DateTime.MinValue)
			{
				// Written as month/day/year with the invariant culture, so the separators do not
				// depend on the device's culture settings.
				list.Add(new MultipartFormDataSection("itemDate", ItemDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture)));
			}
			if (Credit != -1.0)
			{
				// The invariant culture always writes "." as the decimal point, for example 12.5,
				// even where the device uses a comma.
				list.Add(new MultipartFormDataSection("credit", Credit.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? ""));
			}
			if (Debit != -1.0)
			{
				list.Add(new MultipartFormDataSection("debit", Debit.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? ""));
			}
			if (!string.IsNullOrWhiteSpace(Note))
			{
				list.Add(new MultipartFormDataSection("notes", Note));
			}
			if (ImageToUpload != null)
			{
				// EncodeToJPG needs a readable texture; GetTextureFromPath loads images that way.
				byte[] rawData = ImageToUpload.EncodeToJPG();
				// The file name is ParentUuid followed by the local time, e.g. "<uuid>03-07-2024
				// 14-05-09.jpeg", with no character a file name can't hold.
				list.Add(new MultipartFormFileSection("ffile", rawData, ParentUuid + System.DateTime.Now.ToString("MM-dd-yyyy HH-mm-ss") + ".jpeg", "image/jpeg"));
			}
			return list;
		}
	}
	public class ReceiptCaptureInitData
	{
		public string UploadUrl;

		public List<BookData> ListOfBooks = new List<BookData>();

		public List<CategoryData> ListOfCategories = new List<CategoryData>();

		public ReceiptCaptureInitData(JSONNode node)
		{
			// Each array element becomes one entry, in order, so list indexes match the dropdown
			// indexes that CreateReceiptCapture builds from these lists.
			foreach (KeyValuePair<string, JSONNode> item in node["book_list"].AsArray)
			{
				ListOfBooks.Add(new BookData(item));
			}
			foreach (KeyValuePair<string, JSONNode> item2 in node["category_list"].AsArray)
			{
				ListOfCategories.Add(new CategoryData(item2));
			}
			if (node.HasKey("url"))
			{
				UploadUrl = node["url"].Value;
			}
		}
	}
}
