using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SydaVio.Main.Helpers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SydaVio.Helpers
{
	/// <summary>
	/// Сохранение бинарных данных
	/// </summary>
	public static class BinarySerializer
	{
		/// <summary>
		/// Сохранение данных в файл в бинарном формате
		/// </summary>
		/// <param name="path">Путь к файлу</param>
		/// <param name="obj">Сохраняемый объект</param>
		public static void Serialize(string path, object obj)
		{
			// File layout: a BinaryFormatter-written byte array holding the zlib-compressed
			// BinaryFormatter bytes of obj. Deserialize undoes exactly these two layers.
			// FileMode.Create overwrites an existing file.
			var data = new FileStream(path, FileMode.Create);
			var stream = new MemoryStream();
			var binFmt = new BinaryFormatter();
			binFmt.Serialize(stream, obj);
			binFmt.Serialize(data, CompressHelper.ZlibCodecCompress(stream.ToArray()));
			stream.Close();
			data.Close();
		}

		/// <summary>
		/// Сохранение данных в файл в бинарном формате, методом Zlib
		/// </summary>
		/// <param name="path">Путь к файлу</param>
		/// <param name="obj">Сохраняемый объект</param>
		public static void SerializeCompressed(string path, object obj)
		{
			var stream = new MemoryStream();
			var binFmt = new BinaryFormatter();
			binFmt.Serialize(stream, obj);
			// The payload is compressed here and again inside Serialize, so only
			// DeserializeCompressed, which removes both layers, can read these files.
			Serialize(path, CompressHelper.ZlibCodecCompress(stream.ToArray()));
		}

		/// <summary>
		/// Десериализация данных из сжатого файла
		/// </summary>
		/// <param name="path">Путь к файлу</param>
		/// <returns>Объект, полученный из файла</returns>
		public static object DeserializeCompressed(string path)
		{
			var stream = Deserialize(path) as byte[];
			// Also null when the file is missing, because Deserialize returns null for that case.
			if (stream == null) return null;
			var data = new MemoryStream(CompressHelper.ZlibCodecDecompress(stream));
			var binFmt = new BinaryFormatter();
			var obj = binFmt.Deserialize(data);
			data.Close();
			return obj;
		}

		/// <summary>
		/// Десериализация данных из файла
		/// </summary>
		/// <param name="path">Путь к файлу</param>
		/// <returns>Объект, полученный из файла</returns>
		public static object Deserialize(string path)
		{
			// A missing file gives null, not an exception, so callers must handle null as "no
			// saved data".
			if (!File.Exists(path)) return null;
			var data = new FileStream(path, FileMode.Open);
			var binFmt = new BinaryFormatter();

			var bytes = CompressHelper.ZlibCodecDecompress((byte[]) binFmt.Deserialize(data));
			var stream = new MemoryStream(bytes);
			var obj = binFmt.Deserialize(stream);
			stream.Close();
			data.Close();
			return obj;
		}
	}
}
