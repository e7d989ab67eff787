// Stand-in for the Sinput input library and the keyboard and gamepads behind it: once a frame the host hands over
// the controls that each slot holds, with an axis value from -1 to 1. A press is a control held this frame and not
// the last.
using System.Collections.Generic;
using SinputSystems;

namespace SinputSystems
{
    public enum InputDeviceSlot
    {
        keyboard, gamepad1, gamepad2, gamepad3, gamepad4, gamepad5, gamepad6, gamepad7, gamepad8,
        gamepad9, gamepad10, gamepad11, gamepad12, gamepad13, gamepad14, gamepad15, gamepad16, none
    }
}

public static class Sinput
{
    static Dictionary<(InputDeviceSlot, string), float> held = new Dictionary<(InputDeviceSlot, string), float>(), last = held;

    /// <summary>The devices' state for this frame.</summary>
    public static void Hold(Dictionary<(InputDeviceSlot, string), float> controls){
        last = held;
        held = controls;
    }

    public static bool GetButtonDown(string control){ return GetSlotPress(control) != InputDeviceSlot.none; }

    public static bool GetButton(string control, InputDeviceSlot slot){ return held.ContainsKey((slot, control)); }

    public static float GetAxisRaw(string control, InputDeviceSlot slot){
        held.TryGetValue((slot, control), out float value);
        return value;
    }

    public static InputDeviceSlot GetSlotPress(string control){
        foreach ((InputDeviceSlot slot, string name) in held.Keys){
            if (name == control && !last.ContainsKey((slot, name))){
                return slot;
            }
        }
        return InputDeviceSlot.none;
    }
}
