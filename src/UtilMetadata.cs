/*
 * Reads image metadata with WPF's BitmapDecoder and turns it into display strings on a
 * cMetadataImage. GetMeta decodes the first frame and derives the colour space and pixel size. For
 * each camera field it first tries a System.Photo query through the GetMetadata helpers; if that
 * yields nothing, it tries a raw IFD path through the Read* extensions, which unpack packed
 * rationals. Each field has its own try block, so a bad tag leaves the others intact, and the
 * collected strings reach the result only at the end. For JPEG files it also fills GPS fields from
 * shell property columns.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

namespace Melratra {
	static class UtilMetadata {


		static string[] MetadataSuportedFormatsArray;


		[MethodImpl(MethodImplOptions.NoInlining)]
		static UtilMetadata() {
			MetadataSuportedFormatsArray = new string[] { "jpg", "tif", "tga", "cr2", "raw", "nef", "png", "bmp", "jpeg", "tiff"};
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool isMetadataSupported(string FileType) {

			// The match is exact and case-sensitive: "jpg" is supported, but "JPG" and ".jpg" are
			// not.
			if (Array.IndexOf(MetadataSuportedFormatsArray, FileType) > -1) {
				return true;
			} else {
				return false;
			}

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetMetadataValue(BitmapMetadata bitmapMetadata, string metadataQuery) {

			// Callers pass only the final name part; for example, "ISOSpeed" becomes
			// "System.Photo.ISOSpeed".
			metadataQuery = "System.Photo." + metadataQuery;
			if (bitmapMetadata.ContainsQuery(metadataQuery)) return bitmapMetadata.GetQuery(metadataQuery);
			return null;

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static T GetMetadataValue<T>(BitmapMetadata bitmapMetadata, string metadataQuery) {

			object v = GetMetadataValue(bitmapMetadata, metadataQuery);
			// The runtime type must equal T exactly, with no conversion: a value boxed as a
			// different numeric type yields default(T), as does a missing tag.
			if (v != null && v.GetType() == typeof(T)) return (T)v;
			return default(T);

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetMetadataText(BitmapMetadata bitmapMetadata, string metadataQuery) {

			object v = GetMetadataValue(bitmapMetadata, metadataQuery);
			// A missing tag becomes an empty string rather than null, so callers can test the
			// result with IsNullOrWhiteSpace.
			return v == null ? "" : v.ToString();

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object GetMetadataValueGeneral(BitmapMetadata bitmapMetadata, string metadataQuery) {

			if (bitmapMetadata.ContainsQuery(metadataQuery)) return bitmapMetadata.GetQuery(metadataQuery);
			return null;

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static double? ReadUnsignedRational(this BitmapMetadata metadata, string query) {

			ulong? value = metadata.ReadULong(query);
			return value.HasValue ? ConvertToUnsignedRational(value.Value) : (double?)null;

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static double ConvertToUnsignedRational(ulong value) {

			// The low 32 bits are the numerator and the high 32 bits the denominator; for example,
			// (100 << 32) | 1 gives 1/100 = 0.01.
			return (double)(value & uint.MaxValue) / (double)((value & 0xFFFFFFFF00000000L) >> 32);

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ulong? ReadULong(this BitmapMetadata metadata, string query) {

			// Unboxing requires a stored ulong; any other type throws InvalidCastException, which
			// GetMeta's per-field catch blocks absorb.
			return (ulong?)metadata.ReadObject(query);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static object ReadObject(this BitmapMetadata metadata, string query) {

			return metadata.ContainsQuery(query) ? metadata.GetQuery(query) : null;

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static double? ReadSignedRational(this BitmapMetadata metadata, string query) {

			long? value = metadata.ReadLong(query);
			// Uses the same packing as the unsigned version, with the denominator's top bit masked
			// off; for example, numerator 2 over denominator 3 gives about 0.67.
			return value.HasValue ? (double)(value.Value & uint.MaxValue) / (double)((value.Value & 0x7FFFFFFF00000000L) >> 32) : (double?)null;

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static long? ReadLong(this BitmapMetadata metadata, string query) {

			return (long?)metadata.ReadObject(query);

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static cMetadataImage GetMeta(string mypath) {

			cMetadataImage mi = new cMetadataImage();
			string Focal = "", FNumber = "", Shutter = "", ExpComp = "", ISO = "", DPI = "", flash = "", resolution = "";
			bool isValid = false;

			try {

				using (Stream fileStream = File.Open(mypath, FileMode.Open, FileAccess.Read)) {
					BitmapDecoder decoder = BitmapDecoder.Create(fileStream, BitmapCreateOptions.None, BitmapCacheOption.None);
					int myFrame = 0;

					try {

						BitmapFrame bf = decoder.Frames[myFrame];
						BitmapMetadata md = bf.Metadata as BitmapMetadata;

						// Without a BitmapMetadata the result is returned as created: isValid is
						// false and every string is unset.
						if (md == null) return mi;

						try {
							if (bf.Format == PixelFormats.Cmyk32)
								mi.colorSpace = "CMYK";
							else if (bf.Format == PixelFormats.Bgr24)
								mi.colorSpace = "RGB";
							else if (bf.Format == PixelFormats.Bgr32)
								mi.colorSpace = "RGB+A";
							else
								mi.colorSpace = bf.Format.ToString().ToUpper();

							resolution = bf.PixelWidth + " x " + bf.PixelHeight;
						}
						catch (Exception e) { MessageBox.Show(e.ToString()); }


						try {
							ISO = GetMetadataText(md, "ISOSpeed").ToString();
							if (!string.IsNullOrWhiteSpace(ISO)) {
								ISO = "ISO " + ISO;
								isValid = true;
							}
						}
						catch {
						}

						// If the System.Photo lookup gave nothing, the raw IFD query is tried;
						// each field below follows the same pattern.
						if (string.IsNullOrWhiteSpace(ISO)) {
							try {
								string v = "" + GetMetadataValueGeneral(md, "/ifd/{ushort=34665}/{ushort=34855}");
								if (!string.IsNullOrWhiteSpace(v)) {
									ISO = "ISO " + v;
									isValid = true;
								}
							}
							catch {
							}
						}

						#region Shutter
						try {
							double v = GetMetadataValue<double>(md, "ExposureTime");
							// A missing exposure reads as 0 and gives an empty string. Below one
							// second it is shown as a reciprocal (0.5 becomes "1/2s"); otherwise
							// it gets one decimal (2 becomes "2.0s").
							string s; if (v == 0) s = ""; else if (v < 1) s = string.Format("1/{0}s", (int)(1d / v)); else s = string.Format("{0:0.0}s", v);
							Shutter = s;
							isValid = true;
						}
						catch {
						}

						if (string.IsNullOrWhiteSpace(Shutter)) {
							try {
								object vObj = GetMetadataValueGeneral(md, "/ifd/{ushort=34665}/{ushort=33434}");
								if (vObj != null) {
									var s = ConvertToUnsignedRational((ulong)vObj);
									// For example, a rational of 0.01 gives 1/0.01 = 100 and the
									// text "1/100".
									string v = "1/" + (1d / s).ToString("#");
									if (!string.IsNullOrWhiteSpace(v)) Shutter = v;
									isValid = true;
								}
							}
							catch {
							}
						}
						#endregion

						#region FNumber
						try {
							FNumber = "" + GetMetadataText(md, "FNumber");
							if (!string.IsNullOrWhiteSpace(FNumber)) FNumber = "F" + cHelper.FormatToXDecimals(FNumber, 2);
							isValid = true;
						}
						catch {
						}

						if (string.IsNullOrWhiteSpace(FNumber)) {
							try {
								object vObj = GetMetadataValueGeneral(md, "/ifd/{ushort=34665}/{ushort=33437}");
								if (vObj != null) {
									string v = "" + ReadUnsignedRational(md, "/ifd/{ushort=34665}/{ushort=33437}");
									if (!string.IsNullOrWhiteSpace(v)) FNumber = cHelper.FormatToXDecimals(v, 2);
									isValid = true;
								}
							}
							catch {
							}
						}
						#endregion FNumber

						#region Focal
						try {
							Focal = "" + GetMetadataText(md, "FocalLength");
							if (!string.IsNullOrWhiteSpace(Focal)) {
								Focal = cHelper.FormatToXDecimals(Focal, 1);
								Focal += "mm";
								isValid = true;
							}
						}
						catch {
						}

						if (string.IsNullOrWhiteSpace(Focal)) {
							try {
								string v = "" + ReadUnsignedRational(md, "/ifd/{ushort=34665}/{ushort=37386}");
								if (!string.IsNullOrWhiteSpace(v)) {
									Focal = cHelper.FormatToXDecimals(v, 1) + "mm";
									isValid = true;
								}
							}
							catch {
							}
						}

						#endregion Focal

						#region ExpComp

						try {
							string v = GetMetadataText(md, "ExposureBias");
							double d = 0;
							double.TryParse(v, out d);
							// A zero or unparsable bias leaves ExpComp empty, which hides it and
							// lets the raw fallback run; -0.3333 is shown as "-0.33".
							if (d != 0) {
								ExpComp = d.ToString("0.##");
								isValid = true;
							}
						}
						catch {
						}

						if (string.IsNullOrWhiteSpace(ExpComp)) {
							try {
								string v = "" + ReadSignedRational(md, "/ifd/{ushort=34665}/{ushort=37380}");
								if (!string.IsNullOrWhiteSpace(v)) {
									double d = 0;
									double.TryParse(v, out d);
									if (d != 0) {
										ExpComp = d.ToString("0.##");
										isValid = true;
									}
								}
							}
							catch {
							}
						}
						#endregion ExpComp

						#region DPI&flash

						try {

							DPI = bf.DpiY.ToString("#") + " DPI";
							flash = GetMetadataText(md, "Flash");
							isValid = true;

						}
						catch {
						}

						#endregion

						#region Date

						try {

							// A null DateTaken leaves the date unset. A value that DateTime.Parse
							// rejects throws and falls through to the raw tag.
							if ((md.DateTaken != null)) mi.DateTaken = DateTime.Parse(md.DateTaken);

						}
						catch (Exception dfs) { //"/ifd/{ushort=306}"

							try {

								string date = GetMetadataValueGeneral(md, "/ifd/{ushort=306}").ToString();
								// If the raw string is empty or starts with "0000", the parser
								// returns false and DateTaken becomes DateTime.MinValue.
								TryParseExifDateString(date, out DateTime dt);
								mi.DateTaken = dt;

							}
							catch {
							}

						}
						#endregion

					}
					catch (Exception sd) {
					}

				}

				try {

					// GPS is tried only when the lower-cased extension is ".jpg"; these shell
					// reads run after the decoder's stream is closed.
					if ((Path.GetExtension(mypath).ToLower() == ".jpg")) {
						using (Jam.Shell.ShellBrowser cShell = new Jam.Shell.ShellBrowser(mypath)) {
							var coord = new cGPSInfo();
							coord.Latitude = cShell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("8727CFFF-4868-4EC6-AD5B-81B98521D1AB"), 100), false);
							// The other coordinates are fetched only when the Latitude column has
							// text; otherwise GPSInfo stays unset.
							if (!string.IsNullOrWhiteSpace(coord.Latitude)) {
								coord.Longitude = cShell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("C4C4DBB2-B593-466B-BBDA-D03D27D5E43A"), 100), false);
								coord.Altitude = cShell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("827EDB4F-5B73-44A7-891D-FDFFABEA35CA"), 100), false);
								coord.LatNS = cShell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("029C0252-5B86-46C7-ACA0-2769FFC8E3D4"), 100), false);
								coord.LongEW = cShell.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("33DCF22B-28D5-464C-8035-1EE9EFD25278"), 100), false);
								coord.IsValid = true;
								mi.GPSInfo = coord;
							}
						}
					}

				} catch {
				}

				// The strings are copied only here, so if opening or decoding throws, the outer
				// catch returns mi without them.
				mi.mm = Focal;
				mi.F = FNumber;
				mi.Shutter = Shutter;
				mi.ExpComp = ExpComp;
				mi.ISO = ISO;
				mi.DPI = DPI;
				mi.isValid = isValid;
				mi.flash = flash;
				mi.resolution = resolution;

				return mi;
			}catch { return mi; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryParseExifDateString(string format, out DateTime dateTime) {

			if (string.IsNullOrEmpty(format) || format.StartsWith("0000")) {
				dateTime = DateTime.MinValue;
				return false;
			}

			// Splits the "YYYY:MM:DD hh:mm:ss" layout on colons and spaces into six numeric
			// fields. Fewer pieces or non-numeric text throw, and the caller's catch absorbs the
			// exception.
			var pieces = format.Split(':', ' ');
			var year = int.Parse(pieces[0]);
			var month = int.Parse(pieces[1]);
			var day = int.Parse(pieces[2]);

			var hour = int.Parse(pieces[3]);
			var min = int.Parse(pieces[4]);
			var sec = int.Parse(pieces[5]);

			dateTime = new DateTime(year, month, day, hour, min, sec);

			return true;
		}
	
	}
}
