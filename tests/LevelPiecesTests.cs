/*
 * Checks pieces of the "Level" scene by driving a Player with text commands and reading the public
 * state of named components: the rabbit's side sensors, the rotating stone, the platform belt and
 * the star. xUnit builds a new instance for each test, so every test gets its own GUID-named data
 * folder and a freshly loaded scene from the constructor. Get finds a component by its
 * GameObject's name. Positions and angles in the assertions depend on where the scene places those
 * objects.
 */
using System;
using UnityEngine;
using Xunit;

public class LevelPiecesTests
{
	readonly Player player = new Player(Temp.Dir());

	public LevelPiecesTests()
	{
		player.Run("load Level");
	}

	/// <summary>
	/// Find returns null for a name the scene lacks, so a renamed object fails here with a
	/// NullReferenceException rather than at an assertion.
	/// </summary>
	static T Get<T>(string name) where T : class
	{
		return GameObject.Find(name).GetComponent<T>();
	}

	[Fact]
	public void SensorStaysOnWallsAndLocksWithoutTheKeyHoldsALockItHasTheKeyFor()
	{
		RabbitCol up = Get<RabbitCol>("sensorUP");
		// Only the sensorUP results are asserted: at x 9 stay is set, at 19 _lock is set with
		// LockBlue as lockObject, at 29 stay is set without _lock, and at 0 neither is set.
		player.Run("move Rabbit 9 0 0");
		Assert.True(up.stay);
		player.Run("move Rabbit 19 0 0");
		Assert.True(up._lock);
		Assert.False(up.stay);
		Assert.Equal("LockBlue", up.lockObject.name);
		player.Run("move Rabbit 29 0 0");
		Assert.True(up.stay);
		Assert.False(up._lock);
		player.Run("move Rabbit 0 0 0");
		Assert.False(up.stay);
		// Both flags are forced on before the move, so the final assertion shows the sensor clears
		// them and does not merely leave them unset.
		up.stay = up._lock = true;
		player.Run("move Rabbit 49 0 0");
		Assert.False(up.stay || up._lock);
	}

	[Theory]
	[InlineData(RotateStone.Typ.PION, "LEFT RIGHT")]
	[InlineData(RotateStone.Typ.POZIOM, "UP DOWN")]
	[InlineData(RotateStone.Typ.LEFT_UP, "LEFT UP")]
	[InlineData(RotateStone.Typ.UP_RIGHT, "UP RIGHT")]
	[InlineData(RotateStone.Typ.DOWN_RIGHT, "DOWN RIGHT")]
	[InlineData(RotateStone.Typ.LEFT_DOWN, "LEFT DOWN")]
	public void RabbitCol_ARotateStoneStopsOnlyTheSidesItsTypeNames(RotateStone.Typ typ, string sides)
	{
		Get<RotateStone>("stone").typ = typ;
		foreach (RabbitCol.Typ side in Enum.GetValues(typeof(RabbitCol.Typ)))
		{
			// Each position is one unit off (40, 0, 0) on the side under test: UP at x 39, DOWN at
			// x 41, LEFT at z -1, and RIGHT, the fallback branch, at z 1.
			Vector3 at = side == RabbitCol.Typ.UP ? new Vector3(39, 0, 0) : side == RabbitCol.Typ.DOWN ? new Vector3(41, 0, 0)
				: side == RabbitCol.Typ.LEFT ? new Vector3(40, 0, -1) : new Vector3(40, 0, 1);
			// Moving to the origin first means the stay read next comes only from the new
			// position.
			player.Do("move Rabbit 0 0 0\nmove Rabbit " + at.x + " 0 " + at.z);
			// The expected value is whether the side's name occurs in the sides string. For PION,
			// "LEFT RIGHT" contains "LEFT", so sensorLEFT must stay, and it lacks "UP", so
			// sensorUP must not.
			Assert.Equal(sides.Contains(side.ToString()), Get<RabbitCol>("sensor" + side).stay);
		}
	}

	[Fact]
	public void RotataStepsTheTypeAndTurnsTheStoneAQuarterAtItsSpeed()
	{
		RotateStone stone = Get<RotateStone>("stone");
		player.Run("call stone Rotata");
		// One Rotata call moves PION to POZIOM, and the next call moves it back.
		Assert.Equal(RotateStone.Typ.POZIOM, stone.typ);
		player.Run("wait 0.5");
		float y = stone.transform.rotation.eulerAngles.y;
		// After half a second the stone is partway through its quarter turn. The 45 to 60 range
		// leaves room for frame timing around a turn of about 90 degrees a second.
		Assert.InRange(y, 45, 60);
		player.Run("wait 1");
		Assert.Equal(90, stone.transform.rotation.eulerAngles.y);
		player.Run("call stone Rotata");
		Assert.Equal(RotateStone.Typ.PION, stone.typ);
		// Setting typ directly enters the corner cycle, which steps LEFT_DOWN to LEFT_UP to
		// UP_RIGHT.
		stone.typ = RotateStone.Typ.LEFT_DOWN;
		player.Run("call stone Rotata");
		Assert.Equal(RotateStone.Typ.LEFT_UP, stone.typ);
		player.Run("call stone Rotata");
		Assert.Equal(RotateStone.Typ.UP_RIGHT, stone.typ);
		player.Run("wait 3");
		// Four Rotata calls make four quarter turns, and 4 × 90 = 360, which Unity reports as 0.
		// The 3-second wait gives the later turns time to end.
		Assert.Equal(0, stone.transform.rotation.eulerAngles.y);
	}

	[Fact]
	public void PlatformBeltScrollsAndRotateSwapsDirectionAndTurnsHalf()
	{
		Material belt = Get<Renderer>("Plane").material;
		float before = belt.mainTextureOffset.y, t = Time.time;
		player.Run("wait 1");
		// The expected offset uses the measured Time.time gap, not a flat second. A wait of 1.02 s
		// therefore expects -0.51, checked to 3 decimals.
		Assert.Equal(-0.5f * (Time.time - t), belt.mainTextureOffset.y - before, 3);
		Platform platform = Get<Platform>("platform");
		player.Run("call platform Rotate");
		Assert.Equal(Platform.Direction.RIGHT, platform.dir);
		// The angle is checked right after the call, so each Rotate turns the platform its half
		// turn at once and flips dir between LEFT and RIGHT.
		Assert.Equal(180, platform.transform.rotation.eulerAngles.y);
		player.Run("call platform Rotate");
		Assert.Equal(Platform.Direction.LEFT, platform.dir);
		Assert.Equal(0, platform.transform.rotation.eulerAngles.y);
	}

	[Fact]
	public void StarSpinsNinetyDegreesASecond()
	{
		Transform star = GameObject.Find("star").transform;
		float before = star.localEulerAngles.y, t = Time.time;
		player.Run("wait 1");
		// Uses the measured gap as well. For example, 1.01 s expects 90.9 degrees, checked to 2
		// decimals.
		Assert.Equal(90 * (Time.time - t), star.localEulerAngles.y - before, 2);
	}
}
