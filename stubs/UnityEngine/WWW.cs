// Stand-in for the engine's downloads (WWW) and asset bundles. file:// URLs (query string dropped) and
// loopback http:// URLs are fetched for real; any other host answers an error without being contacted.
// An asset bundle here is a ZIP archive; LoadAssetAsync(name, typeof(AudioClip)) gives the clip of a WAV entry
// of that name, with its length, or null.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		public string url { get; private set; }
		volatile bool done;
		byte[] data;
		string failure;

		public WWW(string url)
		{
			this.url = url;
			Task.Run(() => Fetch(url));
		}

		void Fetch(string address)
		{
			try
			{
				var uri = new Uri(address);
				if (uri.IsFile) data = File.ReadAllBytes(uri.LocalPath);
				else if ((uri.Scheme == "http" || uri.Scheme == "https") && uri.IsLoopback) data = http.GetByteArrayAsync(uri).Result;
				else failure = "Cannot resolve destination host";
			}
			catch (Exception ex)
			{
				failure = (ex.InnerException ?? ex).Message;
			}
			done = true;
		}

		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? failure : null; } }
		public byte[] bytes { get { return data ?? new byte[0]; } }
		public string text { get { return data == null ? string.Empty : Encoding.UTF8.GetString(data); } }
		public AssetBundle assetBundle { get { return done && data != null ? AssetBundle.From(data) : null; } }

		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0) { return new WWW(url); }

		public void Dispose() { }
	}

	public class AssetBundle : Object
	{
		byte[] archive;

		internal static AssetBundle From(byte[] data)
		{
			try
			{
				using (new ZipArchive(new MemoryStream(data))) { }
				return new AssetBundle { archive = data };
			}
			catch (InvalidDataException)
			{
				return null;
			}
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			var request = new AssetBundleRequest { isDone = true, progress = 1f };
			using (var zip = new ZipArchive(new MemoryStream(archive)))
			{
				var entry = zip.GetEntry(name);
				if (entry != null && type == typeof(AudioClip))
				{
					using (var s = entry.Open())
					{
						var ms = new MemoryStream();
						s.CopyTo(ms);
						request.asset = ClipFromWav(Path.GetFileNameWithoutExtension(name), ms.ToArray());
					}
				}
			}
			return request;
		}

		// Reads the header of a RIFF/WAVE PCM file: enough for the clip's length.
		static AudioClip ClipFromWav(string name, byte[] wav)
		{
			if (wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE") return null;
			int channels = 0, rate = 0, bits = 0;
			for (int pos = 12; pos + 8 <= wav.Length;)
			{
				string id = Encoding.ASCII.GetString(wav, pos, 4);
				int size = BitConverter.ToInt32(wav, pos + 4);
				if (id == "fmt ")
				{
					channels = BitConverter.ToInt16(wav, pos + 10);
					rate = BitConverter.ToInt32(wav, pos + 12);
					bits = BitConverter.ToInt16(wav, pos + 22);
				}
				else if (id == "data" && channels > 0 && bits > 0)
				{
					int frames = Math.Min(size, wav.Length - pos - 8) / (channels * bits / 8);
					return AudioClip.Create(name, frames, channels, rate, false);
				}
				pos += 8 + size + (size & 1);
			}
			return null;
		}

		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}
