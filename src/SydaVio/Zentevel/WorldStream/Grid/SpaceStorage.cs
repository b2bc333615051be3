/*
 * Stores one object's saved state: a Hashtable of typed values plus position, rotation and scale
 * kept as float arrays. Typed getters return a default when a key is missing and convert numbers
 * through double, so ints and floats can be read either way. Vector3 values are split into three
 * float entries whose keys are the name, a separator and x, y or z. Serialize copies the transform
 * arrays into the table under *_Network keys and writes it with BinaryFormatter. Deserialize
 * replaces the whole table and rebuilds the transform from those keys, so its input must come from
 * Serialize.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace SydaVio.Zentevel.WorldStream.Grid
{
    using System;
    using System.Collections;
    using System.IO;
    using UnityEngine;

    /// <summary>
    ///     Класс представляющий хранилище данных. Данные хранятся в Hashtable
    /// </summary>
    [Serializable]
    public class SpaceStorage : ISpaceStorage
    {
        /// <summary>
        /// Joins a vector's key and component, e.g. "pos" becomes "pos__sep@sep__x", "…y" and "…z".
        /// </summary>
        private const string _key_delimiter = "__sep@sep__";
        // Позиция
        private float[] _position = new float[3];
        public Hashtable _storage;

        private Vector3 position
        {
            get { return new Vector3(_position[0], _position[1], _position[2]); }
            set
            {
                _position[0] = value.x;
                _position[1] = value.y;
                _position[2] = value.z;
            }
        }

        private Vector3 rotation
        {
            get { return new Vector3(_rotation[0], _rotation[1], _rotation[2]); }
            set
            {
                _rotation[0] = value.x;
                _rotation[1] = value.y;
                _rotation[2] = value.z;
            }
        }

        private Vector3 scale
        {
            get { return new Vector3(_scale[0], _scale[1], _scale[2]); }
            set
            {
                _scale[0] = value.x;
                _scale[1] = value.y;
                _scale[2] = value.z;
            }
        }

        private float[] _rotation = new float[3];
        /// <summary>
        /// Scale defaults to 1, so a storage that never sets a scale loads at unit size.
        /// </summary>
        private float[] _scale = new float[] {1, 1, 1};

        public SpaceStorage()
        {
            _storage = new Hashtable();
        }

        ~SpaceStorage()
        {
        }

        public void SetFloat(string key, float value)
        {
            _storage[key] = value;
        }

        public float GetFloat(string key, float _default = 0)
        {
            return _storage.ContainsKey(key) ? (float) Convert.ToDouble(_storage[key]) : _default;
        }

        public void SetInt(string key, int value)
        {
            _storage[key] = value;
        }

        public int GetInt(string key, int _default = 0)
        {
            // The cast truncates toward zero: a stored 2.7 reads as 2.
            return _storage.ContainsKey(key) ? (int) Convert.ToDouble(_storage[key]) : _default;
        }

        public void SetString(string key, string value)
        {
            _storage[key] = value;
        }

        public string GetString(string key, string _default = "")
        {
            // A missing key gives the default, while a stored value that is not a string makes the
            // cast throw.
            return _storage.ContainsKey(key) ? (string) _storage[key] : _default;
        }

        public void SetBool(string key, bool value)
        {
            _storage[key] = value;
        }

        public bool GetBool(string key, bool _default = false)
        {
            return _storage.ContainsKey(key) ? Convert.ToBoolean(_storage[key]) : _default;
        }

        public void SetVector3(string key, Vector3 value)
        {
            SetFloat(key + _key_delimiter + "x", value.x);
            SetFloat(key + _key_delimiter + "y", value.y);
            SetFloat(key + _key_delimiter + "z", value.z);
        }

        public void SetVector3(string key, float x, float y, float z)
        {
            SetFloat(key + _key_delimiter + "x", x);
            SetFloat(key + _key_delimiter + "y", y);
            SetFloat(key + _key_delimiter + "z", z);
        }


        public Vector3 GetVector3(string key)
        {
            return GetVector3(key, Vector3.zero);
        }

        public Vector3 GetVector3(string key, Vector3 _default)
        {
            return new Vector3(GetFloat(key + _key_delimiter + "x", _default.x), //
                GetFloat(key + _key_delimiter + "y", _default.y), //
                GetFloat(key + _key_delimiter + "z", _default.z));
        }

        public Vector3 GetScale()
        {
            return scale;
        }

        public void SetScale(Vector3 scale)
        {
            this.scale = scale;
        }

        public void SetScale(float x, float y, float z)
        {
            scale = new Vector3(x, y, z);
        }

        public Vector3 GetPosition()
        {
            return position;
        }

        public string GetGuid()
        {
            // Reads the "GUID" entry and returns an empty string when it is absent; GetGUID below
            // reads the same key.
            return GetString("GUID", "");
        }

        public void SetPosition(Vector3 position)
        {
            this.position = position;
        }

        public void SetPosition(float x, float y, float z)
        {
            position = new Vector3(x, y, z);
        }

        public Vector3 GetRotation()
        {
            return rotation;
        }

        public void SetRotation(Vector3 rotation)
        {
            this.rotation = rotation;
        }

        public void SetRotation(float x, float y, float z)
        {
            rotation = new Vector3(x, y, z);
        }

        public string[] GetStringArray(string name)
        {
            if (_storage.ContainsKey(name))
            {
                // A value of another type comes back as null through the "as" cast.
                return _storage[name] as string[];
            }
            return new string[0];
        }

        public void SetStringArray(string name, string[] array)
        {
            _storage[name] = array;
        }

        /// <summary>
        ///     Устанавливает данные трансформации объекта, с уже загруженными данными
        /// </summary>
        /// <param name="t"></param>
        public void LoadTransform(Transform t)
        {
            t.position = GetPosition();
            // Rotation is kept as Euler angles in degrees; position and rotation apply in world
            // space and scale as local scale.
            t.rotation = Quaternion.Euler(GetRotation());
            t.localScale = GetScale();
        }
        public void SetTransform(Transform t)
        {
            SetPosition(t.position);
            SetRotation(t.rotation.eulerAngles);
            SetScale(t.localScale);
        }

        public void SetObject(string name, object obj)
        {
            _storage[name] = obj;
        }

        public object GetObject(string name)
        {
            if (_storage.ContainsKey(name))
            {
                return _storage[name];
            }
            return null;
        }

        public string GetGUID()
        {
            return GetString("GUID", "");
        }

        public void Debug()
        {
            UnityEngine.Debug.Log(string.Format("Count of objects = {0}",_storage.Count));
            foreach (DictionaryEntry kv in _storage)
            {
                UnityEngine.Debug.Log(string.Format("{0} = {1}",kv.Key, kv.Value));
            }
        }

        public byte[] Serialize()
        {
            var ms = new MemoryStream();
            var formatter = new BinaryFormatter();
            // The arrays themselves are stored, so later Set calls that write into them also
            // change these table entries.
            if (_storage.Contains("position_Network"))
                _storage["position_Network"] = _position;
            else
                _storage.Add("position_Network", _position);
            if (_storage.Contains("rotation_Network"))
                _storage["rotation_Network"] = _rotation;
            else
                _storage.Add("rotation_Network", _rotation);
            if (_storage.Contains("scale_Network"))
                _storage["scale_Network"] = _scale;
            else
                _storage.Add("scale_Network", _scale);
            formatter.Serialize(ms, _storage);
            var bytes = ms.ToArray();
            ms.Close();
            return bytes;
        }

        public void Deserialize(byte[] data)
        {
            var formatter = new BinaryFormatter();
            var ms = new MemoryStream(data);
            var ss = (Hashtable) formatter.Deserialize(ms);
            _storage = ss;
            ms.Close();
            // Input without these keys fails here, because the null entries are indexed.
            var pos = (float[]) _storage["position_Network"];
            var rot = (float[]) _storage["rotation_Network"];
            var sca = (float[]) _storage["scale_Network"];
            SetPosition(pos[0], pos[1], pos[2]);
            SetRotation(rot[0], rot[1], rot[2]);
            SetScale(sca[0], sca[1], sca[2]);
        }
    }
}
