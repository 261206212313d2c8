// Stand-in for the Unity engine (UnityEngine): Material and Shader (shader property values are kept, nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object { }

    public class Material : Object
    {
        [SerializeField] Shader m_Shader;
        Dictionary<string, object> mValues;

        Dictionary<string, object> Values { get { return mValues ?? (mValues = new Dictionary<string, object>()); } }

        Material() { }
        public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            if (source.mValues != null) mValues = new Dictionary<string, object>(source.mValues);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        T Get<T>(string n, T def) { object v; return Values.TryGetValue(n, out v) && v is T ? (T)v : def; }

        public void SetFloat(string name, float value) { Values[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetInt(string name, int value) { Values[name] = (float)value; }
        public void SetColor(string name, Color value) { Values[name] = value; }
        // An unset colour reads white, as _Color does in Unity's shaders.
        public Color GetColor(string name)
        {
            object v; Values.TryGetValue(name, out v);
            if (v is Vector4) { var x = (Vector4)v; return new Color(x.x, x.y, x.z, x.w); }
            return v is Color ? (Color)v : Color.white;
        }
        public void SetVector(string name, Vector4 value) { Values[name] = value; }
        public void SetTexture(string name, Texture value) { Values[name] = value; }
        /// <summary>
        /// A texture set by ID is kept under its own key, so GetTexture with the property's name
        /// does not find it, whereas Unity resolves a name and its ID to the same property.
        /// </summary>
        public void SetTexture(int nameID, Texture value) { SetTexture("#" + nameID, value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
    }
}
