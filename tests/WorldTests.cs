/*
 * Drives bullet raycasts, trace pooling, interaction prompts, doors and the ammo pickup in a
 * running scene and checks their visible results: line-renderer points, decal children, prompt
 * text, HUD text and door leaf rotations. Box builds thin colliders on a chosen layer, and Decals
 * counts what has been parented under a named object.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests
{
    private static readonly Vector3 Eye = new(0f, 1.6f, 0f);

    private static GameObject Box(string name, Vector3 position, float size, int layer)
    {
        var box = new GameObject(name) { layer = layer };
        box.transform.position = position;
        // The collider is only 0.1 deep, so its near face sits 0.05 in front of its position.
        box.AddComponent<BoxCollider>().size = new Vector3(size, size, 0.1f);
        return box;
    }

    /// <summary>
    /// GetComponentsInChildren includes the object's own transform, hence the minus one.
    /// </summary>
    private static int Decals(string name) => GameObject.Find(name).GetComponentsInChildren<Transform>().Length - 1;

    [Fact]
    public void WallbangsKeepTheNearestThreeInOrderBeforeTheSolidHit()
    {
        Game.Start();
        Host.Set(Game.Find<BulletRaycast>(), "bulletTraceOriginOffset", new Vector3(0.1f, -0.1f, 0.2f));
        // Boxes are created farthest first, z 7 down to 3, so the test also checks that hits are
        // sorted by distance rather than by creation order.
        for (int z = 7; z > 2; z--) Box("Thin " + z, new Vector3(0f, 1.6f, z), 1f, Scene.WallbangLayer);
        Assert.True(BulletRaycast.FireBullet(Eye, Vector3.forward * 2f));
        LineRenderer trace = Game.Find<LineRenderer>();
        // The trace starts at the eye plus the origin offset: (0, 1.6, 0) + (0.1, -0.1, 0.2).
        Assert.Equal(new Vector3(0.1f, 1.5f, 0.2f).ToString(), trace.GetPosition(0).ToString());
        // The hits are the near faces of the boxes at z 3, 4 and 5 (z minus 0.05), then the solid
        // hit at 14.5; the boxes at 6 and 7 are passed over even though they lie closer than the
        // solid hit.
        Assert.Equal(new[] { 2.95f, 3.95f, 4.95f, 14.5f }, Enumerable.Range(1, 4).Select(i => MathF.Round(trace.GetPosition(i).z, 2)));
        Assert.Equal(new[] { 1, 1, 1, 0, 0, 1 }, new[] { "Thin 3", "Thin 4", "Thin 5", "Thin 6", "Wall", "Target" }.Select(Decals));
    }

    [Fact]
    public void TracesAreReusedOldestFirstAndHiddenAfterTheirLifetime()
    {
        Game.Start();
        for (int i = 0; i < 10; i++) BulletRaycast.FireBullet(Eye, Vector3.forward);
        // Ten traces fill the pool; the eleventh shot, fired backwards, hits nothing and returns
        // false.
        Assert.False(BulletRaycast.FireBullet(Eye, -Vector3.forward));
        LineRenderer oldest = Game.Find<LineRenderer>();
        // The reused oldest trace now ends 500 units behind the eye, the length of a miss.
        Assert.Equal(new Vector3(0f, 1.6f, -500f), oldest.GetPosition(oldest.positionCount - 1));
        Assert.True(oldest.enabled);
        // Traces stay visible briefly after firing and must be hidden once 0.22 seconds have
        // passed.
        Host.Run(0.22f);
        Assert.False(oldest.enabled);
    }

    [Fact]
    public void ThePromptNamesTheInteractableNearestTheScreenCentre()
    {
        Game.Match();
        // The crate is slightly off-centre, so the prompt must keep naming the door that sits
        // nearer the screen centre.
        Box("Crate", new Vector3(0.2f, 1.6f, 1.5f), 0.2f, Scene.InteractableLayer).AddComponent<Interactable>();
        Host.Frame();
        Assert.Equal("[E] Open\nDoor", Game.Text("ContextInfo (TMP)"));
        Game.Turn(180f);
        Assert.Equal("", Game.Text("ContextInfo (TMP)"));
    }

    [Fact]
    public void TheDoubleDoorSwingsItsLeavesOpenAndShut()
    {
        Game.Match();
        Transform[] leaves = Game.Field<Transform[]>(Game.Find<Door>(), "transforms");
        Game.Turn(-90f);
        Game.Press(Game.Interact);
        Assert.Equal("[E] Close\nDouble Door", Game.Text("ContextInfo (TMP)"));
        Host.Run(0.5f);
        // Halfway through the swing the first leaf has turned about 46.8 degrees, compared to one
        // decimal place.
        Assert.Equal(46.8f, Quaternion.Angle(leaves[0].rotation, Quaternion.identity), 1);
        Host.Run(1f);
        // By the end the second leaf rests at 270 degrees about y.
        Assert.Equal(new Vector3(0f, 270f, 0f).ToString(), leaves[1].rotation.eulerAngles.ToString());
        Game.Press(Game.Interact);
        Host.Run(1.1f);
        Assert.Equal("[E] Open\nDouble Door", Game.Text("ContextInfo (TMP)"));
        Assert.Equal(0f, Quaternion.Angle(leaves[0].rotation, Quaternion.identity), 1);
    }

    [Fact]
    public void TheSingleDoorOpensOnTheServerWithoutAnOwner()
    {
        Game.Match();
        var door = Game.Find<DoorNew>();
        Game.Press(Game.Interact);
        Assert.Equal("[E] Close\nDoor", Game.Text("ContextInfo (TMP)"));
        Host.Run(0.4f);
        // With no owner, the host still holds authority and turns the door to 90 degrees.
        Assert.True(door.HasAuthority);
        Assert.Equal(90f, door.transform.rotation.eulerAngles.y, 1);
    }

    [Fact]
    public void AmmoGoesToAPlayerOnly()
    {
        Game.Match();
        Game.Turn(90f);
        Assert.Equal("[E] Pick up\nAmmo (24)", Game.Text("ContextInfo (TMP)"));
        var robot = new GameObject("Robot");
        robot.AddComponent<FishNet.Object.NetworkObject>();
        // An object with a network object and an interaction controller but no player must not
        // collect the ammo.
        Game.Find<AmmoPickup>().GetComponent<Interactable>().InteractWith(robot.AddComponent<InteractionController>());
        Host.Frame();
        Assert.NotNull(Game.Find<AmmoPickup>());
        Game.Press(Game.Interact);
        Assert.Null(Game.Find<AmmoPickup>());
        // After a player picks it up, the HUD shows the expected "8 / 48".
        Assert.Equal("8 / 48", Game.Text("BottomRight (TMP)"));
    }
}
