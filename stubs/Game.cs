// Stand-in for the host game: the classes and fields that the plug-in reads, and the methods that
// its hooks patch. Play itself is the host's part. Fields the game keeps private are public here;
// the plug-in reads them by name through Ref all the same. Each patched method is NoInlining so
// the JIT cannot inline it past a patch.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public static class GameManager
{
    public static bool multiplayer;

    public static bool Multiplayer() => multiplayer;
}

public static class SemiFunc
{
    public static bool RunIsLevel() => RunManager.instance && !RunManager.instance.levelIsShop;

    public static PlayerAvatar PlayerAvatarGetFromPhotonID(int photonId)
    {
        var view = PhotonView.Find(photonId);
        return view ? view.GetComponent<PlayerAvatar>() : null;
    }
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public int levelsCompleted;
    public bool levelIsShop;
    public bool allPlayersDead;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeLevel(bool completedLevel)
    {
        if (completedLevel)
            levelsCompleted++;
    }
}

public class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;
    public bool allExtractionPointsCompleted;
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();
}

public class LevelGenerator : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateDone() { }
}

public class PlayerAvatar : MonoBehaviour
{
    public PhotonView photonView;
    public PhysGrabber physGrabber;
    public string steamID;
    public string playerName;
}

public class PhysGrabber : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public bool grabbed;
    public Transform grabbedObjectTransform;
    public PhysGrabObject grabbedPhysGrabObject;
}

public class PhysGrabObject : MonoBehaviour
{
    public PlayerAvatar lastPlayerGrabbing;

    /// <summary>The player whose view has this id takes hold of the object.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Grab(int playerViewID)
    {
        var view = PhotonView.Find(playerViewID);
        var grabber = view ? view.GetComponent<PhysGrabber>() : null;
        if (!grabber)
            return;
        grabber.grabbed = true;
        grabber.grabbedObjectTransform = transform;
        grabber.grabbedPhysGrabObject = this;
        lastPlayerGrabbing = grabber.playerAvatar;
    }
}

public class PhysGrabCart : MonoBehaviour
{
    public int itemsInCart;
}

public class ValuableObject : MonoBehaviour { }

public class ItemValuableBox : MonoBehaviour { }

public class ItemBattery : MonoBehaviour
{
    public float batteryLife = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class ItemDrone : MonoBehaviour
{
    public PlayerAvatar droneOwner;
}

public class ItemToggle : MonoBehaviour
{
    public int playerTogglePhotonID;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleItem(int playerViewID)
    {
        playerTogglePhotonID = playerViewID;
    }
}

public class ItemGun : MonoBehaviour { }
public class ItemMelee : MonoBehaviour { }
public class ItemStunBaton : MonoBehaviour { }
public class ItemStaffTorque : MonoBehaviour { }
public class ItemStaffVoid : MonoBehaviour { }
public class ItemStaffZeroGravity : MonoBehaviour { }
public class ItemShockwave : MonoBehaviour { }
public class ItemCartCannonMain : MonoBehaviour { }
public class ItemCartLaser : MonoBehaviour { }

public enum EnemyType { VeryLight, Light, Medium, Heavy, VeryHeavy }

public class Enemy : MonoBehaviour
{
    public EnemyType Type = EnemyType.Medium;
}

public class EnemyHealth : MonoBehaviour
{
    /// <summary>The enemy's full health.</summary>
    public int health = 100;
    public PlayerAvatar objectHurtPlayer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Death() { }
}

public class HurtCollider : MonoBehaviour
{
    public bool deathPit;
    public PlayerAvatar hurtPlayer;

    /// <summary>The damage itself is the host's part.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnemyHurt(Enemy enemy) { }
}
