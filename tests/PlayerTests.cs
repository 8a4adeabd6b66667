/*
 * These tests play a match through Game.Match and check the own player's camera, body and HUD,
 * movement, firing, reload, grenades, flashlight, damage, the finger gun's animation and network
 * serialization. Other spawns a second player through the server manager, from the prefab held by
 * the transport, with its flashlight already on. Private ammo and timing values are seeded with
 * Host.Set between steps. Results are read from HUD text, scene lookups and private fields via
 * Game.Field.
 */
using FishNet;
using FishNet.Serializing;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    private static PlayerController Other(Vector3 position)
    {
        var prefab = Game.Field<GameObject>(Game.Find<FishySteamworks.FishySteamworks>(), "playerPrefab");
        GameObject other = Object.Instantiate(prefab, position, Quaternion.identity);
        // The flashlight value is set before Spawn, so the spawned player starts with its
        // spotlight enabled.
        other.GetComponent<PlayerController>().FlashlightOn.Value = true;
        InstanceFinder.ServerManager.Spawn(other);
        return other.GetComponent<PlayerController>();
    }

    [Fact]
    public void TheOwnPlayerGetsTheCameraAndHudAndOthersDoNot()
    {
        PlayerController player = Game.Match();
        Assert.True(player.playerCamera.gameObject.activeInHierarchy && GameObject.Find("Effects") != null);
        // The camera renders into a texture, and the GameView raw image shows that same texture.
        Assert.Same(player.playerCamera.targetTexture, GameObject.Find("GameView").GetComponent<RawImage>().texture);
        Renderer model = Game.Field<GameObject>(player, "playerModel").GetComponent<Renderer>();
        // The own body is on rendering layer mask 2, has only the invisible shadow-caster material
        // and has its collider off.
        Assert.Equal(2u, model.renderingLayerMask);
        Assert.Same(Game.Field<Material>(player, "invisibleShadowCasterMaterial"), Assert.Single(model.materials));
        Assert.False(model.GetComponent<Collider>().enabled);
        Assert.Same(player, Game.Field<PlayerController>(Game.Find<FingergunAnimator>(), "playerController"));
        // The HUD ammo reads magazine / reserve.
        Assert.Equal("8 / 24", Game.Text("BottomRight (TMP)"));
        Assert.Equal("Bob", Game.Text("Name (TMP)"));
        Assert.Equal("Player (Bob)", player.name);

        PlayerController other = Other(new Vector3(0f, 0f, 5f));
        Assert.False(other.playerCamera.gameObject.activeSelf);
        Assert.True(Game.Field<Light>(other, "flashlightSpotlight").enabled);
    }

    [Fact]
    public void MoveLookAndSprintDriveTheBody()
    {
        PlayerMovement movement = Game.Match().GetComponent<PlayerMovement>();
        Game.Turn(90f);
        // A 90 degree turn makes the body face +x, so the forward stick below moves it along world
        // x.
        Assert.Equal(1f, movement.transform.forward.x, 3);
        InputSystem.Set(Game.Move, new Vector2(0f, 2f));
        InputSystem.Hold("<Keyboard>/leftShift");
        Host.Frame();
        // A stick of (0, 2) becomes a local direction of length 1 on z. With shift held, the body
        // then moves at 8 along world x.
        Assert.Equal(new Vector3(0f, 0f, 1f), movement.LocalLocomotion);
        Assert.True(movement.Input_Sprint_Value);
        Assert.Equal(8f, movement.Velocity.x, 3);
        Assert.Equal(8f, movement.RealVelocity.x, 3);
    }

    [Fact]
    public void FiringUsesAmmoWaitsTheDelayAndStopsWhenEmpty()
    {
        PlayerController player = Game.Match();
        Game.Press(Game.Fire);
        // Two presses fire only once: the second falls within the fire delay, so the magazine
        // drops from 8 to 7, not 6.
        Game.Press(Game.Fire);
        Assert.Equal("7 / 24", Game.Text("BottomRight (TMP)"));
        Assert.Equal(new Vector3(0f, 0f, 1f), Game.Find<Rigidbody>().velocity);
        LineRenderer trace = Game.Find<LineRenderer>();
        // The trace has three points, and the second lies on x = 0 because a standing player's
        // shot is not spread.
        Assert.Equal(3, trace.positionCount);
        Assert.Equal(0f, trace.GetPosition(1).x);

        Host.Set(player, "ammoMag", 0);
        Host.Run(1f);
        // With the magazine at 0, a press after the delay fires nothing, so the reserve is not
        // touched either.
        Game.Press(Game.Fire);
        Assert.Equal("0 / 24", Game.Text("BottomRight (TMP)"));
    }

    [Fact]
    public void MovingSpreadsTheShot()
    {
        Game.Match();
        InputSystem.Set(Game.Move, new Vector2(0f, 1f));
        InputSystem.Hold("<Keyboard>/leftShift");
        Host.Frame();
        Game.Press(Game.Fire);
        // The shot is measured from the point 1.6 up and 0.16 forward. Its direction must lie
        // within 15 degrees of forward, since cos 15° ≈ 0.966, yet not exactly along it, since the
        // dot product must stay below 0.999999.
        Vector3 shot = Game.Find<LineRenderer>().GetPosition(1) - new Vector3(0f, 1.6f, 0.16f);
        Assert.InRange(Vector3.Dot(shot.normalized, Vector3.forward), System.MathF.Cos(15f * Mathf.Deg2Rad), 0.999999f);
    }

    [Fact]
    public void ReloadFillsTheMagazineFromTheReserveOnly()
    {
        PlayerController player = Game.Match();
        Game.Press("<Keyboard>/r");
        Assert.Equal("8 / 24", Game.Text("BottomRight (TMP)"));
        Host.Set(player, "ammoMag", 3);
        Game.Press("<Keyboard>/r");
        // A mag of 3 takes 5 from a reserve of 24, giving 8 / 19. With 2 in reserve, 3 + 2 gives 5
        // / 0, and with none left the magazine stays at 3.
        Assert.Equal("8 / 19", Game.Text("BottomRight (TMP)"));
        Host.Set(player, "ammoMag", 3);
        Host.Set(player, "ammoReserve", 2);
        Game.Press("<Keyboard>/r");
        Assert.Equal("5 / 0", Game.Text("BottomRight (TMP)"));
        Host.Set(player, "ammoMag", 3);
        Game.Press("<Keyboard>/r");
        Assert.Equal("3 / 0", Game.Text("BottomRight (TMP)"));
    }

    [Fact]
    public void ASmokeGrenadeDetonatesOnceItsTimeIsSetAndKeepsItsCooldown()
    {
        PlayerController player = Game.Match();
        Game.Press("<Mouse>/rightButton");
        GrenadeController grenade = Game.Find<GrenadeController>();
        // With the stub's AddForce, a z velocity of 10 × 0.02 = 0.2 means the throw's force over
        // the grenade's mass is 10 along z.
        Assert.Equal(10f * Time.fixedDeltaTime, grenade.GetComponent<Rigidbody>().velocity.z, 3);
        Host.Run(2f);
        Assert.NotNull(Game.Find<SmokeController>());
        Host.Run(3f);
        // Smoke appears within 2 s and the grenade is gone by 5 s. A throw made while on cooldown
        // spawns nothing, and the smoke is gone after 30 s in all.
        Assert.True(grenade == null);
        Game.Press("<Mouse>/rightButton");
        Assert.Null(Game.Find<GrenadeController>());
        Host.Run(25f);
        Assert.Null(Game.Find<SmokeController>());

        // A copy that is instantiated but never spawned over the network makes no smoke within 3
        // s.
        GameObject grenadePrefab = Game.Field<GameObject>(player, "grenadePrefab"), clientCopy = Object.Instantiate(grenadePrefab, Vector3.zero, Quaternion.identity);
        Host.Run(3f);
        Assert.Null(Game.Find<SmokeController>());
        Object.Destroy(clientCopy);

        // Setting detonationTime on the prefab affects every later grenade. A value of 0 counts as
        // unset, so after 5 s the grenade remains and no smoke appears.
        Host.Set(grenadePrefab.GetComponent<GrenadeController>(), "detonationTime", 0f);
        Game.Press("<Mouse>/rightButton");
        Host.Run(5f);
        Assert.NotNull(Game.Find<GrenadeController>());
        Assert.Null(Game.Find<SmokeController>());
    }

    [Fact]
    public void TheFlashlightToggles()
    {
        PlayerController player = Game.Match();
        Light light = Game.Field<Light>(player, "flashlightSpotlight");
        Game.Press("<Keyboard>/f");
        Assert.True(player.FlashlightOn.Value && light.enabled);
        Game.Press("<Keyboard>/f");
        Assert.False(player.FlashlightOn.Value || light.enabled);
    }

    [Fact]
    public void ABulletHitOnAnyPartDamagesAndAPlayerWithoutHealthBecomesARagdoll()
    {
        Game.Match();
        PlayerController other = Other(new Vector3(0f, 0f, 5f));
        BulletRaycast.FireBullet(new Vector3(0f, 1f, 0f), Vector3.forward);
        Assert.Equal(74f, other.Health.Value);

        other.SetHealth(0f);
        Host.Frame();
        // Unity's == on objects reports a destroyed object as null, which Assert.Null would not,
        // because it checks the reference only.
        Assert.True(other == null);
        // At health 0, one frame replaces the player with a ragdoll clone at the same position.
        Assert.Equal(new Vector3(0f, 0f, 5f), GameObject.Find("Ragdoll(Clone)").transform.position);
    }

    [Fact]
    public void TheFingerGunBobsAndShowsItsFireFrames()
    {
        Game.Match();
        var gun = Game.Find<FingergunAnimator>();
        Material material = gun.GetComponent<MeshRenderer>().material;
        InputSystem.Set(Game.Move, new Vector2(0f, 1f));
        Host.Run(0.5f);
        // Walking bobs the gun sideways, and 2 s after stopping it has settled back to x = 0.
        Assert.NotEqual(0f, gun.transform.localPosition.x);
        InputSystem.Set(Game.Move, new Vector2(0f, 0f));
        Host.Run(2f);
        Assert.Equal(0f, gun.transform.localPosition.x, 3);

        gun.Fire();
        // Fire shows frame 1 at once and frame 2 after 0.1 s, then returns to frame 0 after 0.3 s
        // in all.
        Assert.Equal(1f, material.GetVector("_TexPos").x);
        Host.Run(0.1f);
        Assert.Equal(2f, material.GetVector("_TexPos").x);
        Host.Run(0.2f);
        Assert.Equal(0f, material.GetVector("_TexPos").x);
    }

    [Fact]
    public void AnInteractionControllerIsWrittenAndReadBackAsTheSameOne()
    {
        var controller = Game.Match().GetComponent<InteractionController>();
        var writer = new Writer();
        GenericWriter<InteractionController>.Write(writer, controller);
        // Reading the written controller back yields the same live instance, not a copy.
        Assert.Same(controller, GenericReader<InteractionController>.Read(new Reader(writer.GetBuffer())));
    }
}
