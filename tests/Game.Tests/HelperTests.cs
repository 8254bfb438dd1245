/*
 * Runs the game through the Play harness and checks supporting behaviours: song and sound lines
 * that the AudioSource stub writes to the log, the camera's glide to its target, items that spin
 * and then leave or keep spinning, the avatar and logo timers, and the hour spinning in the quiz.
 * The tests drive the game with Select, Start, Quiz, Do and game.Wait, then read the log,
 * PlayerPrefs, components and transforms.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HelperTests : Play
{
    [Fact]
    public void MusicPlaysRandomSongsAtTheStoredVolumeUnlessOff()
    {
        Select("Delaware");
        // Volumes print with at most two decimals, so 0.3 appears without a trailing zero; Single
        // also requires that exactly one song has started so far.
        Assert.Matches(@"^\[music\] Song[123] at 0\.3$", log.Single(l => l.StartsWith("[music] Song")));
        game.Wait(20);
        Assert.Equal(2, log.Count(l => l.StartsWith("[music] Song")));

        Start("--oug");
        Do("press startButt");
        game.Wait(20);
        // PlayOneShot logs volume times volumeScale, so 0.36 is that product.
        Assert.Contains("[sound] Oug at 0.36", log);

        Set(("MusicStop", 1));
        int n = log.Count;
        Start();
        Do("press startButt");
        // Skip(n) limits the check to lines logged after MusicStop was set and the game restarted.
        Assert.DoesNotContain(log.Skip(n), l => l.StartsWith("[music] Song"));
    }

    [Fact]
    public void TheCameraGlidesToItsTargetAndSettles()
    {
        Select("Delaware");
        CameraController cam = Camera.main.GetComponent<CameraController>();
        Assert.True(cam.moving);
        Assert.NotEqual(cam.targetPos, cam.transform.position);
        game.Wait(6);
        Assert.False(cam.moving);
        Assert.Equal(new Vector3(0, 14, 40), cam.transform.position);
    }

    [Fact]
    public void ItemsSpinWaitFlyToTheCameraAndGoOrSpinOnWithoutOne()
    {
        Select("Delaware", hour: 1);
        GameObject hour = Find(WaitFor("Hour"));
        Quaternion turn = hour.transform.rotation;
        game.Wait(0.5f);
        Assert.NotEqual(turn, hour.transform.rotation);
        game.Wait(13);
        Assert.False(hour);

        Quiz("Delaware", coins: 1);
        Transform coin = Find("coin").transform;
        Vector3 at = coin.position;
        turn = coin.rotation;
        game.Wait(20);
        Assert.Equal(at, coin.position);
        Assert.NotEqual(turn, coin.rotation);
    }

    [Fact]
    public void AvatarHidesAfterItsAnimationAndTheLogoGoesAfterItsTimer()
    {
        Select("Delaware");
        GameObject logo = Find("mapController").GetComponent<DestroyerScript>().obj;
        Map.avatar.gameObject.SetActive(true);
        // At 0.9 seconds, inside the stub's one-second animation, the avatar and the logo both
        // still exist; by 5.4 seconds both are gone.
        game.Wait(0.9f);
        Assert.True(Find("avatar") && logo);
        game.Wait(4.5f);
        Assert.True(!Find("avatar") && !logo);
    }

    [Fact]
    public void QuestRotateSpinsTheHourInTheQuiz()
    {
        Quiz("Delaware", hours: 1);
        Quaternion turn = Find("hour").transform.rotation;
        game.Wait(1);
        Assert.NotEqual(turn, Find("hour").transform.rotation);
    }
}
