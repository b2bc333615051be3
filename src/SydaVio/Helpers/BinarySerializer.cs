using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SydaVio.Main.Helpers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SydaVio.Helpers
{
	/// <summary>
	/// Типы, которые могут быть в сохранённых данных: простые типы, строки, перечисления, Guid, DateTime,
	/// Hashtable, ArrayList, List, Dictionary (с их компараторами), массивы этих типов и типы самой игры
	/// </summary>
	sealed class SaveDataBinder : SerializationBinder
	{
		private static readonly string[] generics = {
			"System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2", "System.Collections.Generic.KeyValuePair`2",
			"System.Collections.Generic.GenericEqualityComparer`1", "System.Collections.Generic.ObjectEqualityComparer`1",
			"System.Collections.Generic.EnumEqualityComparer`1"
		};

		private static readonly Type[] types = {
			typeof(string), typeof(decimal), typeof(Guid), typeof(DateTime), typeof(System.Collections.Hashtable), typeof(System.Collections.ArrayList)
		};

		public override Type BindToType(string assemblyName, string typeName)
		{
			var type = Type.GetType(typeName + ", " + assemblyName);
			if (type != null && IsAllowed(type))
				return type;
			throw new SerializationException("Unexpected type in save data: " + typeName);
		}

		private static bool IsAllowed(Type type)
		{
			if (type.IsArray)
				return IsAllowed(type.GetElementType());
			if (type.IsGenericType)
				return (type.Assembly == typeof(SaveDataBinder).Assembly || type.Assembly == typeof(object).Assembly
					&& generics.Contains(type.GetGenericTypeDefinition().FullName)) && type.GetGenericArguments().All(IsAllowed);
			return type.IsPrimitive || type.IsEnum || types.Contains(type) || type.Assembly == typeof(SaveDataBinder).Assembly;
		}
	}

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
			if (stream == null) return null;
			var data = new MemoryStream(CompressHelper.ZlibCodecDecompress(stream));
			var binFmt = new BinaryFormatter{ Binder = new SaveDataBinder() };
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
			if (!File.Exists(path)) return null;
			var data = new FileStream(path, FileMode.Open);
			var binFmt = new BinaryFormatter{ Binder = new SaveDataBinder() };

			var bytes = CompressHelper.ZlibCodecDecompress((byte[]) binFmt.Deserialize(data));
			var stream = new MemoryStream(bytes);
			var obj = binFmt.Deserialize(stream);
			stream.Close();
			data.Close();
			return obj;
		}
	}
}
