// Stand-in for Photon PUN classic: offline play on this machine only (one local player, RPCs called at once).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllBufferedViaServer }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public interface IPunObservable {
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

// Only passed along: no script reads who sent a message or when.
public struct PhotonMessageInfo { }

public class PhotonPlayer {
    public int ID { get; }
    public string NickName { get; set; } = "";

    public PhotonPlayer(int id) => ID = id;
}

public class RoomOptions {
    public byte MaxPlayers;
}

public class TypedLobby { }

public class Room {
    public string Name { get; internal set; }
    public int MaxPlayers { get; internal set; }
}

// Values written with SendNext and read back with ReceiveNext in the same order.
public class PhotonStream {
    private readonly List<object> data;
    private int readIndex;

    public PhotonStream(bool write, object[] data = null) {
        isWriting = write;
        this.data = data == null ? new List<object>() : new List<object>(data);
    }

    public bool isWriting { get; }

    public void SendNext(object value) => data.Add(value);
    public object ReceiveNext() => data[readIndex++];
    public object[] ToArray() => data.ToArray();
}

public class PhotonView : Photon.MonoBehaviour {
    // The [PunRPC] methods by type, name and argument count, found once: the game sends RPCs every frame.
    private static readonly Dictionary<(Type, string, int), MethodInfo[]> rpcMethods = new Dictionary<(Type, string, int), MethodInfo[]>();

    private int id;

    public int viewID { get => id; set => PhotonNetwork.Register(this, value); }

    public PhotonPlayer owner => PhotonNetwork.player;
    public bool isMine => true;

    public static PhotonView Find(int viewID) => PhotonNetwork.FindView(viewID);

    internal void SetId(int value) => id = value;

    // A view without an id, or copied with the id of a live view, gets a fresh one.
    private void Awake() => PhotonNetwork.Register(this, id);

    private void OnDestroy() => PhotonNetwork.Unregister(this);

    public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
        if (target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered)
            Deliver(methodName, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters) {
        if (targetPlayer == PhotonNetwork.player)
            Deliver(methodName, parameters);
    }

    // Calls every [PunRPC] method of that name and argument count on this GameObject's scripts.
    private void Deliver(string methodName, object[] parameters) {
        parameters = parameters ?? new object[0];
        bool found = false;
        foreach (var behaviour in GetComponents<UnityEngine.MonoBehaviour>()) {
            foreach (var method in RpcMethods(behaviour.GetType(), methodName, parameters.Length)) {
                found = true;
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, parameters, null);
            }
        }
        if (!found)
            Debug.LogError("PhotonView " + viewID + ": no [PunRPC] method " + methodName + " with " + parameters.Length + " arguments on " + name);
    }

    // Private ones of base classes included; an override and the method it overrides count once.
    private static MethodInfo[] RpcMethods(Type type, string methodName, int argCount) {
        var key = (type, methodName, argCount);
        if (rpcMethods.TryGetValue(key, out var methods))
            return methods;
        var list = new List<MethodInfo>();
        var seen = new HashSet<MethodInfo>();
        for (var t = type; t != null; t = t.BaseType) {
            foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                if (method.Name == methodName && method.IsDefined(typeof(PunRPC), true) && method.GetParameters().Length == argCount
                    && seen.Add(method.GetBaseDefinition()))
                    list.Add(method);
            }
        }
        return rpcMethods[key] = list.ToArray();
    }
}

public static class PhotonNetwork {
    private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    private static int lastId;

    public static readonly PhotonPlayer player = new PhotonPlayer(1);

    public static bool offlineMode;
    public static bool automaticallySyncScene;

    static PhotonNetwork() {
        Engine.Resetting += () => {
            views.Clear();
            lastId = 0;
            LeaveRoom();
        };
    }

    // Only this machine takes part, so its player is the master client and the whole list.
    public static bool isMasterClient => true;
    public static PhotonPlayer[] playerList => new[] { player };

    public static string playerName { get => player.NickName; set => player.NickName = value; }

    public static bool inRoom => room != null;
    public static Room room { get; private set; }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
        if (inRoom) {
            Debug.LogError("CreateRoom: already in room " + room.Name);
            return false;
        }
        room = new Room { Name = roomName ?? Guid.NewGuid().ToString(), MaxPlayers = roomOptions == null ? 0 : roomOptions.MaxPlayers };
        return true;
    }

    public static void LeaveRoom() => room = null;

    public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) {
        var prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null) {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab \"" + prefabName + "\" registered in Resources");
            return null;
        }
        var clone = UnityEngine.Object.Instantiate(prefab, position, rotation);
        // Awake already gave the active views fresh ids; the others get theirs now.
        foreach (var view in clone.GetComponentsInChildren<PhotonView>(true)) {
            if (FindView(view.viewID) != view)
                Register(view, 0);
        }
        return clone;
    }

    public static void Destroy(PhotonView targetView) => UnityEngine.Object.Destroy(targetView.gameObject);

    // Gives the view that id, or a fresh one for 0 or an id held by another view, and makes it findable.
    internal static void Register(PhotonView view, int id) {
        Unregister(view);
        while (id == 0 || views.ContainsKey(id))
            id = ++lastId;
        view.SetId(id);
        views[id] = view;
    }

    internal static void Unregister(PhotonView view) {
        if (views.TryGetValue(view.viewID, out var current) && ReferenceEquals(current, view))
            views.Remove(view.viewID);
    }

    internal static PhotonView FindView(int id) => views.TryGetValue(id, out var view) && view ? view : null;
}

namespace Photon {
    public class MonoBehaviour : UnityEngine.MonoBehaviour {
        private PhotonView cachedView;

        public PhotonView photonView => cachedView ? cachedView : (cachedView = GetComponent<PhotonView>());
    }

    public class PunBehaviour : MonoBehaviour { }
}
