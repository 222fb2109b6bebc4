// Stand-in of Unity's packages and modules: Video, Rendering, Pool, InputSystem, Jobs (run at once on schedule),
// Collections (NativeArray over a managed array), Mathematics, Burst, Analytics, Profiling, Scripting.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public sealed class VideoClip : Object
    {
        public string originalPath { get; set; } = "";
        public double length { get; set; }
        public ulong frameCount { get; set; }
        public double frameRate { get; set; } = 30;
        public uint width { get; set; }
        public uint height { get; set; }
    }

    // No decoding: a clip or a reachable URL prepares at once (events on the next frame); an unreachable URL raises
    // errorReceived as when offline. Time does not advance.
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public delegate void TimeEventHandler(VideoPlayer source, double seconds);
        /// <summary>
        /// loopPointReached, frameDropped and clockResyncOccurred are never raised here, and
        /// frameReady fires at most once, when playback starts; Unity raises these as playback
        /// runs.
        /// </summary>
        public event EventHandler prepareCompleted, loopPointReached, started, frameDropped, seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;
        public event TimeEventHandler clockResyncOccurred;

        readonly Dictionary<ushort, AudioSource> m_Audio = new Dictionary<ushort, AudioSource>();
        readonly Dictionary<ushort, bool> m_Mute = new Dictionary<ushort, bool>();
        readonly Dictionary<ushort, float> m_Volume = new Dictionary<ushort, float>();
        bool m_PlayWhenPrepared, m_Preparing;
        int m_Prepare; // the latest prepare's number: a reset or a newer prepare leaves an older one's callback nothing to do
        double m_Time;
        string m_Url = "";
        VideoClip m_Clip;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public string url { get => m_Url; set { m_Url = value ?? ""; Reset(); } }
        public VideoClip clip { get => m_Clip; set { m_Clip = value; Reset(); } }
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public Texture texture => isPrepared ? targetTexture : null;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.AudioSource;
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public bool isLooping { get; set; }
        public bool sendFrameReadyEvents { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public ushort controlledAudioTrackCount { get; set; } = 1;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused => isPrepared && !isPlaying;
        public bool canSetTime => true;
        public bool canStep => true;
        public double length => m_Clip?.length ?? 0;
        public float frameRate => (float)(m_Clip?.frameRate ?? 30);
        public ulong frameCount => m_Clip?.frameCount ?? 0;
        public uint width => m_Clip?.width ?? 0;
        public uint height => m_Clip?.height ?? 0;
        public double clockTime => m_Time;
        public double time { get => m_Time; set { m_Time = Math.Max(0, value); Engine.Post(() => { if (this) seekCompleted?.Invoke(this); }); } }
        public long frame { get => (long)(m_Time * frameRate); set => time = frameRate > 0 ? value / (double)frameRate : 0; }

        void Reset() { isPrepared = false; isPlaying = false; m_Preparing = false; m_Prepare++; m_Time = 0; }

        public void Prepare()
        {
            if (isPrepared || m_Preparing) return;
            string err = null;
            if (source == VideoSource.Url)
            {
                if (!Uri.TryCreate(m_Url, UriKind.Absolute, out var u)) err = "Cannot read file.";
                else if (HostMap.Resolve(u) == null) err = "Cannot resolve destination host";
            }
            else if (m_Clip == null) err = "No video clip";
            m_Preparing = true;
            int id = ++m_Prepare;
            Engine.Post(() =>
            {
                if (id != m_Prepare || !this) return;
                m_Preparing = false;
                if (err != null) { m_PlayWhenPrepared = false; errorReceived?.Invoke(this, err); return; }
                isPrepared = true;
                prepareCompleted?.Invoke(this);
                if (m_PlayWhenPrepared) { m_PlayWhenPrepared = false; StartPlaying(); }
            });
        }
        void StartPlaying()
        {
            isPlaying = true; started?.Invoke(this);
            if (sendFrameReadyEvents) frameReady?.Invoke(this, frame);
        }
        public void Play()
        {
            if (isPlaying) return;
            if (isPrepared) { Engine.Post(() => { if (this && isPrepared) StartPlaying(); }); return; }
            m_PlayWhenPrepared = true; Prepare();
        }
        public void Pause() { isPlaying = false; if (!isPrepared) { m_PlayWhenPrepared = false; Prepare(); } }
        public void Stop() { Reset(); m_PlayWhenPrepared = false; }
        public void StepForward() { if (isPrepared) frame = frame + 1; }
        public AudioSource GetTargetAudioSource(ushort trackIndex)
        {
            if (m_Audio.TryGetValue(trackIndex, out var a) && a != null) return a;
            // With no AudioSource set for the track, this stub returns the object's AudioSource,
            // adding one if needed, and remembers it; Unity returns null when none has been set.
            a = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
            m_Audio[trackIndex] = a; return a;
        }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => m_Audio[trackIndex] = source;
        public bool GetDirectAudioMute(ushort trackIndex) => m_Mute.TryGetValue(trackIndex, out var m) && m;
        public void SetDirectAudioMute(ushort trackIndex, bool mute) => m_Mute[trackIndex] = mute;
        public float GetDirectAudioVolume(ushort trackIndex) => m_Volume.TryGetValue(trackIndex, out var v) ? v : 1f;
        public void SetDirectAudioVolume(ushort trackIndex, float volume) => m_Volume[trackIndex] = volume;
        /// <summary>
        /// Track enabling is ignored, and IsAudioTrackEnabled reports true for every track; Unity
        /// stores the setting and reports it back.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public bool IsAudioTrackEnabled(ushort trackIndex) => true;
    }
}

namespace UnityEngine.Rendering
{
    public static class OnDemandRendering
    {
        static int s_Interval = 1;
        public static int renderFrameInterval { get => s_Interval; set => s_Interval = Math.Max(1, value); }
        public static bool willCurrentFrameRender => Time.frameCount % s_Interval == 0;
        /// <summary>
        /// Assumes a base rate of 60 frames per second, so an interval of 2 gives 30 and 3 gives
        /// 20; Unity derives this from the actual target frame rate.
        /// </summary>
        public static int effectiveRenderFrameRate => 60 / s_Interval;
    }

    public sealed class VolumeProfile : ScriptableObject { }
    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public float blendDistance;
        public float weight = 1f;
        public VolumeProfile sharedProfile;
        /// <summary>
        /// Reading profile returns sharedProfile itself, so edits change the shared asset, and
        /// HasInstantiatedProfile stays false. In Unity, reading profile makes an instance copy,
        /// and HasInstantiatedProfile then returns true.
        /// </summary>
        public VolumeProfile profile { get => sharedProfile; set => sharedProfile = value; }
        public bool HasInstantiatedProfile() => false;
    }
}

namespace UnityEngine.Pool
{
    public struct PooledObject<T> : IDisposable where T : class
    {
        readonly T m_Value; readonly ObjectPool<T> m_Pool;
        internal PooledObject(T value, ObjectPool<T> pool) { m_Value = value; m_Pool = pool; }
        void IDisposable.Dispose() => m_Pool.Release(m_Value);
    }

    public class ObjectPool<T> : IDisposable where T : class
    {
        readonly Stack<T> m_Stack;
        readonly Func<T> m_Create;
        readonly Action<T> m_OnGet, m_OnRelease, m_OnDestroy;
        readonly bool m_Check;
        readonly int m_Max;
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            m_Stack = new Stack<T>(Math.Max(0, defaultCapacity)); m_Create = createFunc; m_OnGet = actionOnGet; m_OnRelease = actionOnRelease; m_OnDestroy = actionOnDestroy;
            m_Check = collectionCheck; m_Max = maxSize;
        }
        public int CountAll { get; private set; }
        public int CountActive => CountAll - CountInactive;
        public int CountInactive => m_Stack.Count;
        public T Get()
        {
            T e;
            if (m_Stack.Count == 0) { e = m_Create(); CountAll++; }
            else e = m_Stack.Pop();
            m_OnGet?.Invoke(e);
            return e;
        }
        public PooledObject<T> Get(out T v) => new PooledObject<T>(v = Get(), this);
        public void Release(T element)
        {
            if (m_Check && m_Stack.Count > 0 && m_Stack.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            m_OnRelease?.Invoke(element);
            if (CountInactive < m_Max) m_Stack.Push(element);
            else { CountAll--; m_OnDestroy?.Invoke(element); }
        }
        public void Clear()
        {
            if (m_OnDestroy != null) foreach (var e in m_Stack) m_OnDestroy(e);
            m_Stack.Clear(); CountAll = 0;
        }
        public void Dispose() => Clear();
    }

    public static class ListPool<T>
    {
        static readonly ObjectPool<List<T>> s_Pool = new ObjectPool<List<T>>(() => new List<T>(), null, l => l.Clear());
        public static List<T> Get() { lock (s_Pool) return s_Pool.Get(); }
        public static PooledObject<List<T>> Get(out List<T> value) { lock (s_Pool) return s_Pool.Get(out value); }
        public static void Release(List<T> toRelease) { lock (s_Pool) s_Pool.Release(toRelease); }
    }
}

namespace UnityEngine.InputSystem
{
    public abstract class InputControl<TValue> where TValue : struct { public abstract TValue ReadValue(); }
    public sealed class IntegerControl : InputControl<int> { internal int m_Value; public override int ReadValue() => m_Value; }
    public sealed class Vector2Control : InputControl<Vector2> { internal Func<Vector2> m_Read; public override Vector2 ReadValue() => m_Read?.Invoke() ?? Vector2.zero; }
    public sealed class ButtonControl : InputControl<float>
    {
        internal Func<bool> m_Held;
        public override float ReadValue() => isPressed ? 1f : 0f;
        public bool isPressed => m_Held?.Invoke() ?? false;
    }

    public class InputDevice
    {
        public bool enabled { get; internal set; } = true;
        public string name { get; protected set; } = "";
        public int deviceId { get; internal set; }
    }
    public class Sensor : InputDevice { }
    // A desktop has no step counter.
    public class StepCounter : Sensor
    {
        public static StepCounter current { get; private set; }
        public IntegerControl stepCounter { get; } = new IntegerControl();
    }
    public class Pointer : InputDevice { public Vector2Control position { get; } = new Vector2Control { m_Read = () => Input.mousePosition }; }
    // The desktop mouse, read from UnityEngine.Input.
    public class Mouse : Pointer
    {
        public static Mouse current { get; } = new Mouse();
        Mouse() { name = "Mouse"; }
        public ButtonControl leftButton { get; } = new ButtonControl { m_Held = () => Input.GetMouseButton(0) };
        public ButtonControl rightButton { get; } = new ButtonControl { m_Held = () => Input.GetMouseButton(1) };
        public Vector2Control scroll { get; } = new Vector2Control { m_Read = () => Input.mouseScrollDelta };
    }
    public static class InputSystem
    {
        /// <summary>
        /// Lists only the mouse, in a new array on each read; Unity lists every device that is
        /// present, keyboards and gamepads included.
        /// </summary>
        public static IReadOnlyList<InputDevice> devices => new InputDevice[] { Mouse.current };
        public static void EnableDevice(InputDevice device) { if (device != null) device.enabled = true; }
        public static void DisableDevice(InputDevice device) { if (device != null) device.enabled = false; }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4, AudioKernel = 5 }
    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class WriteOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class DeallocateOnJobCompletionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }

    // Over a managed array: copies of the struct share the data, as Unity's native memory does.
    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] m_Array;
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            // The array is always zeroed, even with UninitializedMemory, where Unity leaves the
            // contents undefined. The allocator is only checked, never used.
            m_Array = new T[length];
        }
        public NativeArray(T[] array, Allocator allocator) { if (array == null) throw new ArgumentNullException(nameof(array)); m_Array = (T[])array.Clone(); }
        T[] Checked => m_Array ?? throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
        public int Length => Checked.Length;
        public bool IsCreated => m_Array != null;
        public T this[int index] { get => Checked[index]; set => Checked[index] = value; }
        /// <summary>
        /// Only this copy loses its array, so other copies of the struct can still read and write
        /// the data. Unity's safety checks reject access through every copy once the array is
        /// disposed.
        /// </summary>
        public void Dispose() { _ = Checked; m_Array = null; }
        public T[] ToArray() => (T[])Checked.Clone();
        public void CopyFrom(T[] array) { if (array.Length != Length) throw new ArgumentException("source and destination length must be the same"); Array.Copy(array, m_Array, array.Length); }
    }
}

namespace Unity.Jobs
{
    // Jobs run when scheduled, so every handle is already complete.
    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
        public static void ScheduleBatchedJobs() { }
        public static void CompleteAll(ref JobHandle a, ref JobHandle b) { }
        public static JobHandle CombineDependencies(JobHandle a, JobHandle b) => default;
        public static JobHandle CombineDependencies(JobHandle a, JobHandle b, JobHandle c) => default;
        public static bool CheckFenceIsDependencyOrDidSyncFence(JobHandle jobHandle, JobHandle dependsOn) => true;
    }
    public interface IJobParallelFor { void Execute(int index); }
    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            // Indices run one at a time, in ascending order, on the calling thread before Schedule
            // returns, and innerloopBatchCount and dependsOn are ignored; Unity spreads batches
            // across worker threads in no fixed order.
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }
        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor { for (int i = 0; i < arrayLength; i++) jobData.Execute(i); }
    }
}

namespace UnityEngine.Jobs
{
    using Unity.Jobs;

    public struct TransformAccessArray : IDisposable
    {
        List<Transform> m_List;
        public TransformAccessArray(int capacity, int desiredJobCount = -1) { m_List = new List<Transform>(Math.Max(0, capacity)); }
        public TransformAccessArray(Transform[] transforms, int desiredJobCount = -1) { m_List = new List<Transform>(transforms ?? Array.Empty<Transform>()); }
        List<Transform> L => m_List ?? throw new ObjectDisposedException("TransformAccessArray");
        public bool isCreated => m_List != null;
        public int length => L.Count;
        public int capacity { get => L.Capacity; set => L.Capacity = value; }
        public Transform this[int index] { get => L[index]; set => L[index] = value; }
        public void Add(Transform transform) => L.Add(transform);
        public void RemoveAtSwapBack(int index) { var l = L; l[index] = l[l.Count - 1]; l.RemoveAt(l.Count - 1); }
        public void SetTransforms(Transform[] transforms) { L.Clear(); L.AddRange(transforms); }
        public void Dispose() => m_List = null;
    }

    public struct TransformAccess
    {
        readonly Transform m_T;
        internal TransformAccess(Transform t) { m_T = t; }
        public bool isValid => m_T != null;
        public Vector3 position { get => isValid ? m_T.position : Vector3.zero; set { if (isValid) m_T.position = value; } }
        public Quaternion rotation { get => isValid ? m_T.rotation : Quaternion.identity; set { if (isValid) m_T.rotation = value; } }
        public Vector3 localPosition { get => isValid ? m_T.localPosition : Vector3.zero; set { if (isValid) m_T.localPosition = value; } }
        public Quaternion localRotation { get => isValid ? m_T.localRotation : Quaternion.identity; set { if (isValid) m_T.localRotation = value; } }
        public Vector3 localScale { get => isValid ? m_T.localScale : Vector3.one; set { if (isValid) m_T.localScale = value; } }
    }

    public interface IJobParallelForTransform { void Execute(int index, TransformAccess transform); }
    public static class IJobParallelForTransformExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, JobHandle dependsOn = default) where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.length; i++) jobData.Execute(i, new TransformAccess(transforms[i]));
            return default;
        }
        public static JobHandle ScheduleReadOnly<T>(this T jobData, TransformAccessArray transforms, int batchSize, JobHandle dependsOn = default) where T : struct, IJobParallelForTransform => Schedule(jobData, transforms, dependsOn);
        public static void RunReadOnly<T>(this T jobData, TransformAccessArray transforms) where T : struct, IJobParallelForTransform => Schedule(jobData, transforms);
    }
}

namespace Unity.Burst
{
    public enum FloatMode { Default, Strict, Deterministic, Fast }
    public enum FloatPrecision { Standard, High, Medium, Low }
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute
    {
        public BurstCompileAttribute() { }
        public BurstCompileAttribute(FloatPrecision floatPrecision, FloatMode floatMode) { FloatPrecision = floatPrecision; FloatMode = floatMode; }
        public bool CompileSynchronously { get; set; }
        public bool DisableSafetyChecks { get; set; }
        public FloatMode FloatMode { get; set; }
        public FloatPrecision FloatPrecision { get; set; }
    }
}

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2 : IEquatable<float2>
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public float2(float v) { x = y = v; }
        public static float2 zero => default;
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator -(float2 a) => new float2(-a.x, -a.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator *(float2 a, float s) => new float2(a.x * s, a.y * s);
        public static float2 operator *(float s, float2 a) => new float2(a.x * s, a.y * s);
        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);
        public static float2 operator /(float2 a, float s) => new float2(a.x / s, a.y / s);
        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);
        public static implicit operator float2(float v) => new float2(v);
        public bool Equals(float2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is float2 f && Equals(f);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "float2({0}f, {1}f)", x, y);
    }

    public static class math
    {
        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static double lerp(double x, double y, double s) => x + s * (y - x);
        public static float2 lerp(float2 x, float2 y, float s) => x + (y - x) * s;
        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float length(float2 a) => MathF.Sqrt(dot(a, a));
        public static float distance(float2 a, float2 b) => length(a - b);
    }
}

namespace UnityEngine.Analytics
{
    // Nothing is sent.
    public static class Analytics { public static bool enabled { get; set; } }
}

namespace UnityEngine.Profiling
{
    public static class Profiler { public static void BeginSample(string name) { } public static void EndSample() { } }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)] public sealed class PreserveAttribute : Attribute { }
}
