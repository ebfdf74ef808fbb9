/*
 * Describes the cooking machine controller. Speed, temperature, power, timer, program, recipe,
 * recipe step and status can each be read and set, and the byte-valued Set methods return whether
 * the change succeeded. StartTimer and PauseStopTimer control the countdown, and AppOnSleep and
 * AppOnResume pass app lifecycle changes to the controller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvleDor;

/// <summary>
/// Values are explicit, so each status keeps its numeric code even if members are reordered.
/// </summary>
public enum MachineStatus
{
    Stop = 0,
    Run = 1,
    Pause = 2,
    Standby = 3,
    TimerMode = 4
}

public interface ISmartCookService
{
    int Speed { get; set; }
    int Temperature { get; set; }
    int Power { get; set; }
    TimeSpan Timer { get; set; }
    DBRecipe Recipe { get; set; }
    int RecipeStep { get; set; }
    Program Program { get; set; }
    MachineStatus Status { get; set; }
    List<Program> Programs { get; }
    List<DBRecipeSteps> RecipeSteps { get; }

    Task<bool> SetTimer(byte hour, byte minutes, byte seconds);
    Task<bool> SetSpeed(byte speed);
    Task<bool> SetTemperature(byte temperature);
    Task<bool> SetPower(byte power);
    Task<bool> SetStatus(MachineStatus NewStatus);
    Task<bool> SetProgram(byte program);
    bool StartTimer();
    bool PauseStopTimer();
    public void AppOnSleep();
    public void AppOnResume();
    public void DisableNextRecipePopup();

    void Init();
}
