/*
 * Shows one equipment object at a time, chosen by an artifact's equipment label, and spins it
 * slowly about its vertical axis. The static methods all act through the singleton instance and
 * read the label-to-object table built in Awake, so they need Awake to have run first. The shown
 * item is also stored per world camera rotation, and the rotation handler swaps in the item stored
 * for the new rotation. The spin angle is kept in currentRotation so a newly chosen item starts at
 * the same orientation as the previous one.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class EquipmentCamera : Singleton<EquipmentCamera>
{
    [SerializeField] private EquipmentLabels currentEquipmentLabel;
    private int currentWorldRotation;

    [SerializeField] private EquipmentHolder[] equipmentHolders;
    GameObject activeItem;

    Quaternion currentRotation = Quaternion.identity;

    private Dictionary<EquipmentLabels, GameObject> equipmentHolderDict;

    private Dictionary<int, GameObject> worldRotationActiveItems = new Dictionary<int, GameObject>();

    public static void SetActiveEquipmentBasedOnArtifact(ArtifactGameModel artifact)
    {
        if (artifact != null)
        {
            if (Singleton<EquipmentCamera>.Instance.activeItem != null)
            {
                Singleton<EquipmentCamera>.Instance.activeItem.SetActive(false);
            }

            Singleton<EquipmentCamera>.Instance.currentEquipmentLabel = artifact.EquipmentLabel;
            // TryGetValue writes null into activeItem when no holder has this label, so an unknown
            // label leaves nothing shown.
            Singleton<EquipmentCamera>.Instance.equipmentHolderDict.TryGetValue(Singleton<EquipmentCamera>.Instance.currentEquipmentLabel, out Singleton<EquipmentCamera>.Instance.activeItem);
        

            if (Singleton<EquipmentCamera>.Instance.activeItem != null)
            {
                Singleton<EquipmentCamera>.Instance.activeItem.transform.rotation = Singleton<EquipmentCamera>.Instance.currentRotation;
                Singleton<EquipmentCamera>.Instance.activeItem.SetActive(true);

            }

            // Remove comes before Add because Dictionary.Add throws on an existing key; this
            // replaces whatever was stored for the current rotation, storing null if the label was
            // not found.
            Singleton<EquipmentCamera>.Instance.worldRotationActiveItems.Remove(Singleton<EquipmentCamera>.Instance.currentWorldRotation);
            Singleton<EquipmentCamera>.Instance.worldRotationActiveItems.Add(Singleton<EquipmentCamera>.Instance.currentWorldRotation, Singleton<EquipmentCamera>.Instance.activeItem);
        }
    }

    public static void ClearActiveEquipment()
    {
        if(Singleton<EquipmentCamera>.Instance.activeItem != null)
        {
            Singleton<EquipmentCamera>.Instance.activeItem.SetActive(false);
        }

        Singleton<EquipmentCamera>.Instance.activeItem = null;
        // Only the entry for the current rotation is forgotten; items stored under other rotations
        // stay and are shown again when the camera turns back to them.
        Singleton<EquipmentCamera>.Instance.worldRotationActiveItems.Remove(Singleton<EquipmentCamera>.Instance.currentWorldRotation);
    }

    public static bool HasItemActive
    {
        get
        {
            return (Singleton<EquipmentCamera>.Instance.activeItem != null);
        }
    }

    void Awake()
    {
        // ToDictionary throws if two holders share a label, so each label may appear only once in
        // equipmentHolders.
        equipmentHolderDict = equipmentHolders.ToDictionary(x => x.EquipmentLabel, x => x.EquipmentObject);
    }

    void Start()
    {
        CameraManager.OnWorldCameraRotation += CameraManager_OnWorldCameraRotation;
    }

    void CameraManager_OnWorldCameraRotation(int previousRotation, int newRotation)
    {
        this.currentWorldRotation = newRotation;

        // For rotation 1 the shown item is left untouched; for any other value the item stored for
        // that rotation replaces it, or nothing is shown if none was stored.
        if (newRotation != 1)
        {
            if (activeItem != null)
            {
                activeItem.SetActive(false);
            }

            worldRotationActiveItems.TryGetValue(currentWorldRotation, out activeItem);

            if (activeItem != null)
            {
                activeItem.SetActive(true);
            }
        }
    }

    void Update()
    {
        if (activeItem != null)
        {
            // Turns 8 degrees per second about the local Y axis; at 60 frames per second that is
            // about 0.13 degrees a frame.
            activeItem.transform.Rotate(0.0f, 8.0f * Time.deltaTime, 0.0f );
            // Saved so the next item picked by SetActiveEquipmentBasedOnArtifact starts at this
            // angle.
            currentRotation = activeItem.transform.rotation;
        }
    }

    /// <summary>
    /// Serializable so label and object pairs can be filled in the inspector; Awake turns them into
    /// equipmentHolderDict.
    /// </summary>
    [System.Serializable]
    class EquipmentHolder
    {
        public EquipmentLabels EquipmentLabel;
        public GameObject      EquipmentObject;
    }
}
