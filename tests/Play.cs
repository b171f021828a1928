// Test base: every test builds its own small arena on the engine stand-in and fails if game code threw.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Play : IDisposable
{
    protected Play()
    {
        Engine.Reset();
        Arena.Ground();
        Arena.CameraAndUI();
    }

    public void Dispose() => Assert.Empty(Engine.Errors);

    protected static void Run(float seconds) => Engine.Run(seconds);

    /// <summary>Runs until the condition holds, failing after the time limit.</summary>
    protected static void RunUntil(Func<bool> condition, float limit = 10f)
    {
        for (float t = 0f; !condition(); t += 0.02f)
        {
            Assert.True(t < limit, "condition not met in time");
            Engine.Step();
        }
    }

    protected static GameObject Local(GameObject player)
    {
        Engine.LocalPlayer = player;
        return player;
    }

    /// <summary>Mouse over a world point: the camera sits over the local player, one pixel per unit.</summary>
    protected static Vector3 Pixel(Vector3 worldPoint)
    {
        Vector3 camera = Engine.LocalPlayer.transform.position;
        return new Vector3(worldPoint.x - camera.x, worldPoint.z - camera.z, 0f);
    }

    protected static void Hold(Vector3 worldPoint, float seconds)
    {
        Input.SetMouse(Pixel(worldPoint), true);
        Run(seconds);
    }

    protected static void Release()
    {
        Input.SetMouse(Input.mousePosition, false);
        Engine.Step();
    }

    protected static void Tap(Vector3 worldPoint)
    {
        Hold(worldPoint, 0.04f);
        Release();
    }

    /// <summary>Press at the player, drag to the point and release there: the slot's skill.</summary>
    protected static void Drag(GameObject player, Vector3 worldPoint)
    {
        Input.SetMouse(Pixel(player.transform.position), true);
        Engine.Step();
        Hold(worldPoint, 0.1f);
        Release();
    }

    protected static int Health(GameObject unit) =>
        unit.GetComponent<AIHealth>() != null ? Engine.Inspect<int>(unit.GetComponent<AIHealth>(), "health") : Engine.Inspect<int>(unit.GetComponent<PlayerHealth>(), "health");

    protected static int Kills(GameObject unit) =>
        unit.GetComponent<PlayerScore>() != null ? unit.GetComponent<PlayerScore>().GetKill() : Engine.Inspect<int>(unit.GetComponent<AIScore>(), "kill");

    protected static AIBehavior Behavior(GameObject ai) => ai.GetComponent<AIMotion>().GetAIBehavior();

    protected static bool InState(GameObject unit, string state) => unit.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);

    protected static int Count(string name) => Engine.Objects.Count(o => o.name == name);
}
