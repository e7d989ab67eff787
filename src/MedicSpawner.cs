/*
 * Adds a medic for each new input slot that presses Fire while BulletSpawner allows spawning, and
 * keeps the used slots and live players that MedicController and BulletSpawner read.
 */
using System.Collections.Generic;
using UnityEngine;
using SinputSystems;

public class MedicSpawner : MonoBehaviour
{
    public List<InputDeviceSlot> usedSlots;
    public List<MedicController> players;

    public GameObject medicPrefab;

    public Material[] materials;

    public bool allowSpawning = true;

    // Start is called before the first frame update
    void Start()
    {
        usedSlots = new List<InputDeviceSlot>();
        players = new List<MedicController>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!allowSpawning){
            return;
        }
        
        InputDeviceSlot slotPress = Sinput.GetSlotPress("Fire");
        // A FireP2Keyboard press with no Fire press is recorded as gamepad16, which
        // MedicController maps back to the keyboard.
        if (slotPress == InputDeviceSlot.none && Sinput.GetButtonDown("FireP2Keyboard")){
            slotPress = InputDeviceSlot.gamepad16;
        }

        if (slotPress != InputDeviceSlot.none && !usedSlots.Contains(slotPress)){
            usedSlots.Add(slotPress);
            GameObject medic = Instantiate(medicPrefab);

            MedicController mc = medic.GetComponent<MedicController>();
            mc.transform.localScale = Vector3.one * 0.01f;
            mc.slot = slotPress;

            // Takes the first material no live player uses; if all are taken, the prefab's own
            // material stays.
            foreach(Material m in materials){
                bool available = true;
                foreach(MedicController med in players){
                    if (med.material == m){
                        available = false;
                    }
                }

                if (available){
                    mc.material = m;
                    break;
                }
            }

            players.Add(mc);
        }
    }

    public void Remove(MedicController controller){
        usedSlots.Remove(controller.slot);
        players.Remove(controller);
    }
}
