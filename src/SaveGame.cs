using System;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// What SaveManager keeps: the collar, and parallel arrays with one entry per viewer avatar.
/// </summary>
[Serializable]
public class SaveGame {
    public Collar.Collars playerActiveCollar;
    public int[] viewerAvatarIndex;
    public string[] viewerUserNames;
    public DateTime[] viewerAvatarCreated;
    public Vector3[] viewerAvatarPosition;
    public Quaternion[] viewerAvatarRotation;
}

/// <summary>
/// Engine structs are not serializable, so their fields are written one by one.
/// </summary>
public class Vector3SerializationSurrogate : ISerializationSurrogate {
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context) {
        var v = (Vector3) obj;
        info.AddValue("x", v.x);
        info.AddValue("y", v.y);
        info.AddValue("z", v.z);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) {
        return new Vector3(info.GetSingle("x"), info.GetSingle("y"), info.GetSingle("z"));
    }
}

public class QuaternionSerializationSurrogate : ISerializationSurrogate {
    public void GetObjectData(object obj, SerializationInfo info, StreamingContext context) {
        var q = (Quaternion) obj;
        info.AddValue("x", q.x);
        info.AddValue("y", q.y);
        info.AddValue("z", q.z);
        info.AddValue("w", q.w);
    }

    public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) {
        return new Quaternion(info.GetSingle("x"), info.GetSingle("y"), info.GetSingle("z"), info.GetSingle("w"));
    }
}
