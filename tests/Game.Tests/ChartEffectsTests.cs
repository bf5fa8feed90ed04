using UnityEngine;
using Xunit;

/// <summary>
/// The chart's effects during play. The test chart (data/gameplay) gives, at 120 BPM (half a second a
/// beat): beat 2 "worldlight,B,FF0000,6,0,1,0", beat 4 "worldspeed,3,2", beat 6 "pixelate,8,2,0,1,0" and beat 8
/// "pixelate,big,2,0,1,0".
/// </summary>
public class ChartEffectsTests
{
	static void RunToBeat(double beat)
	{
		TestGame.RunUntil(() => RenderOptions.beatsElapsed >= beat, 10 * GameplaySong.Second, "beat " + beat);
	}

	static void RunSeconds(double seconds)
	{
		EngineHost.RunFrames((int)(seconds * GameplaySong.Second));
	}

	// The world wheel's turn in one frame, in degrees.
	static float WheelTurn()
	{
		float before = GameplaySong.Render.world[0].eulerAngles.z;
		EngineHost.RunFrame();
		float turn = GameplaySong.Render.world[0].eulerAngles.z - before;
		return Mathf.Abs(((turn % 360) + 540) % 360 - 180);
	}

	[Fact]
	public void EffectsReachTheirValuesAtTheirBeatAndGoBack()
	{
		GameplaySong.Start(() => GlobalVars.instance.colorExplosions = true);
		RenderOptions r = GameplaySong.Render;
		Light wheelLight = r.sceneLights[4];
		Pixatron pixelate = r.pixelateEffect;

		// The light: both wheel lights red at 6 for one beat, then back to their colour and their pulse.
		RunToBeat(2);
		Assert.Equal(Color.red, wheelLight.color);
		Assert.Equal(6f, wheelLight.intensity);
		Assert.Equal(Color.red, r.sceneLights[5].color);
		RunSeconds(0.4);
		Assert.Equal(6f, wheelLight.intensity);
		RunToBeat(3.2);
		Assert.Equal(Color.white, wheelLight.color);
		Assert.NotEqual(6f, wheelLight.intensity);

		// The speed: the wheel turns three times as fast for two beats.
		float turn = WheelTurn();
		RunToBeat(4);
		Assert.Equal(3 * turn, WheelTurn(), 3);
		RunSeconds(0.9);
		Assert.Equal(3 * turn, WheelTurn(), 3);

		// The image effect: pixelated by 8 at aspect 2 for one beat, then off.
		Assert.False(pixelate.enabled);
		RunToBeat(6);
		Assert.True(pixelate.enabled);
		Assert.Equal(8f, pixelate.pixelationQuantity);
		Assert.Equal(2f, pixelate.pixelationAspectRatio);
		// The speed is back once its two beats are over.
		RunToBeat(6.2);
		Assert.Equal(turn, WheelTurn(), 3);
		RunToBeat(7.1);
		Assert.False(pixelate.enabled);
		Assert.Equal(0f, pixelate.pixelationQuantity);
		Assert.Equal(1f, pixelate.pixelationAspectRatio);
	}

	[Fact]
	public void ColourExplosionsOffSkipsThePixelation()
	{
		GameplaySong.Start(() => GlobalVars.instance.colorExplosions = false);
		RenderOptions r = GameplaySong.Render;
		float quantity = r.pixelateEffect.pixelationQuantity;
		float turn = WheelTurn();
		RunToBeat(4);
		Assert.Equal(3 * turn, WheelTurn(), 3);
		RunToBeat(6);
		Assert.False(r.pixelateEffect.enabled);
		RunToBeat(8.5);
		Assert.False(r.pixelateEffect.enabled);
		Assert.Equal(quantity, r.pixelateEffect.pixelationQuantity);
	}

	[Fact]
	public void SizeThatDoesNotParseTakesTheDefault()
	{
		GameplaySong.Start(() => GlobalVars.instance.colorExplosions = true);
		RunToBeat(8);
		Assert.True(GameplaySong.Render.pixelateEffect.enabled);
		Assert.Equal(6f, GameplaySong.Render.pixelateEffect.pixelationQuantity);
		Assert.Equal(2f, GameplaySong.Render.pixelateEffect.pixelationAspectRatio);
	}
}
