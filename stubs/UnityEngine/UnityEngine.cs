// A plain stand-in for the Unity engine, the host of RenderBG: only the members that the project's
// code and its example call. It has no renderer, so nothing is ever drawn and every frame that is
// read from the screen comes out blank; the host (the example, or a test) plays the editor's part
// by setting Application.dataPath and sending Start, Update and OnPostRender.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using StbImageWriteSharp;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
        }

        public static float Cos(float f)
        {
            return (float)Math.Cos(f);
        }
    }

    public static class Application
    {
        // In Unity the project's Assets folder; here the host sets it.
        public static string dataPath;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class GameObject
    {
        private List<Component> components = new List<Component>();

        public Transform transform = new Transform();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return (T)component;
                }
            }
            return null;
        }

        // Calls the named method, private ones included, on every MonoBehaviour of this object, as
        // the engine calls Start, Update and OnPostRender.
        public void SendMessage(string methodName)
        {
            foreach (Component component in components)
            {
                if (!(component is MonoBehaviour))
                {
                    continue;
                }
                MethodInfo method = component.GetType().GetMethod(methodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                {
                    method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                }
            }
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform
    {
        public Vector3 position;

        public void LookAt(Transform target)
        {
            // Turning the view matters only to a renderer, which the stand-in does not have.
        }
    }

    public class Camera : Component
    {
    }

    public class Shader
    {
    }

    public class Animator : Component
    {
        public float speed = 1;
        // The last state and time played; there is no model to pose with them.
        public string stateName;
        public float normalizedTime;

        public void Play(string stateName, int layer, float normalizedTime)
        {
            this.stateName = stateName;
            this.normalizedTime = normalizedTime;
        }
    }

    public enum TextureFormat
    {
        RGB24
    }

    public class Texture2D
    {
        private int width;
        private int height;
        // Three bytes a pixel, top row first as PNG stores them.
        private byte[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.pixels = new byte[width * height * 3];
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // Nothing is drawn on the stand-in's screen, so the region read is black; destY
            // counts rows up from the bottom, as in Unity.
            for (int y = destY; y < destY + (int)source.height; y++)
            {
                int row = height - 1 - y;
                Array.Clear(pixels, (row * width + destX) * 3, (int)source.width * 3);
            }
        }

        public void Apply()
        {
            // Unity uploads the pixels to the graphics card here; the stand-in has none.
        }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }
    }
}
