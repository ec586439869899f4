// Stand-in for the game's ZDO and ZDOExtraData (global namespace): only the members this plug-in calls.
// A networked object's record: prefab, place, owner and named values, each kept in a dictionary by hash.
using System.Collections.Generic;
using UnityEngine;

public class ZDO
{
    public enum ObjectType
    {
        Default,
        Prioritized,
        Solid,
        Terrain,
    }

    public ZDOID m_uid;
    public float m_tempSortValue;
    public bool Created;
    public ObjectType Type;
    public uint DataRevision;

    private int m_prefab;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private long m_owner;
    internal bool m_valid = true;

    /// <summary>
    /// Named values are kept on each ZDO here, whereas the game keeps them in ZDOExtraData's shared
    /// tables keyed by ZDOID.
    /// </summary>
    private readonly Dictionary<int, int> m_ints = new();
    private readonly Dictionary<int, long> m_longs = new();
    private readonly Dictionary<int, float> m_floats = new();
    private readonly Dictionary<int, string> m_strings = new();
    private readonly Dictionary<int, Vector3> m_vec3 = new();
    private readonly Dictionary<int, Quaternion> m_quats = new();
    private readonly Dictionary<ZDOExtraData.ConnectionType, ZDOID> m_connections = new();

    public ZDO(ZDOID uid, Vector3 position)
    {
        m_uid = uid;
        m_position = position;
    }

    public bool IsValid() => m_valid;

    public int GetPrefab() => m_prefab;

    public void SetPrefab(int prefab)
    {
        if (m_prefab != prefab)
            Changed();
        m_prefab = prefab;
    }

    public Vector3 GetPosition() => m_position;

    public void SetPosition(Vector3 pos)
    {
        if (!m_position.Equals(pos))
            Changed();
        m_position = pos;
    }

    public Quaternion GetRotation() => m_rotation;

    public void SetRotation(Quaternion rot)
    {
        if (!m_rotation.Equals(rot))
            Changed();
        m_rotation = rot;
    }

    public Vector2s GetSector() => ZoneSystem.GetZone(m_position);

    public long GetOwner() => m_owner;

    public bool HasOwner() => m_owner != 0L;

    public bool IsOwner() => m_owner != 0L && m_owner == ZDOMan.GetSessionID();

    public void SetOwner(long uid)
    {
        // An owner change counts as a data revision here, whereas the game raises a separate
        // OwnerRevision.
        if (m_owner != uid)
            Changed();
        m_owner = uid;
    }

    public ZDOID GetConnectionZDOID(ZDOExtraData.ConnectionType type) =>
        m_connections.TryGetValue(type, out var target) ? target : ZDOID.None;

    public void UpdateConnection(ZDOExtraData.ConnectionType connectionType, ZDOID target)
    {
        if (GetConnectionZDOID(connectionType) == target)
            return;
        if (target.IsNone())
            m_connections.Remove(connectionType);
        else
            m_connections[connectionType] = target;
        Changed();
    }

    public void Set(int hash, int value) => Put(m_ints, hash, value);
    public void Set(int hash, long value) => Put(m_longs, hash, value);
    public void Set(int hash, float value) => Put(m_floats, hash, value);
    public void Set(int hash, string value) => Put(m_strings, hash, value);
    public void Set(int hash, bool value) => Put(m_ints, hash, value ? 1 : 0);
    public void Set(int hash, Vector3 value) => Put(m_vec3, hash, value);
    public void Set(int hash, Quaternion value) => Put(m_quats, hash, value);

    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, long value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, Vector3 value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, Quaternion value) => Set(name.GetStableHashCode(), value);

    public int GetInt(int hash, int defaultValue = 0) => m_ints.GetValueOrDefault(hash, defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.GetValueOrDefault(hash, defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.GetValueOrDefault(hash, defaultValue);
    public string GetString(int hash, string defaultValue = "") => m_strings.GetValueOrDefault(hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out int value) ? value != 0 : defaultValue;
    public Vector3 GetVec3(int hash, Vector3 defaultValue) => m_vec3.GetValueOrDefault(hash, defaultValue);
    public Quaternion GetQuaternion(int hash, Quaternion defaultValue) => m_quats.GetValueOrDefault(hash, defaultValue);

    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public Vector3 GetVec3(string name, Vector3 defaultValue) => GetVec3(name.GetStableHashCode(), defaultValue);
    public Quaternion GetQuaternion(string name, Quaternion defaultValue) => GetQuaternion(name.GetStableHashCode(), defaultValue);

    private void Put<T>(Dictionary<int, T> values, int hash, T value)
    {
        if (values.TryGetValue(hash, out var old) && EqualityComparer<T>.Default.Equals(old, value))
            return;
        values[hash] = value;
        Changed();
    }

    // Every change is a new data revision, as the game counts them for its sync.
    private void Changed() => DataRevision++;

    public override string ToString() => m_uid.ToString();
}

public static class ZDOExtraData
{
    public enum ConnectionType : byte
    {
        None,
        Portal,
    }
}
