/*
 * Which machine value a picker edits: speed, temperature, power or timer.
 */
namespace EvleDor;

public enum PickerType
{
    Speed, Temperature, Power, Timer
}
