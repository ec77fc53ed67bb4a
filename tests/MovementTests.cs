/*
 * Checks Gale's movement by holding keys for a set number of frames and reading her position
 * afterwards. It covers running, jumping, one-way platforms, rolling, sprinting, wading, slipping
 * off slopes, ladders, bouncing off an enemy and carrying a crate. After holds the given keys for
 * the given frames and returns the hero's position, so each step starts where the last one left
 * her. Results are compared with the start or with a remembered x or y, using small tolerances
 * rather than exact values.
 */
using UnityEngine;
using Xunit;

public class MovementTests
{
    /// <summary>
    /// keys are space-separated. An empty string sends a bare "hold", which releases every key
    /// before the wait.
    /// </summary>
    static Vector3 After(GameObject hero, string keys, int frames)
    {
        Play.Run("hold " + keys, "frames " + frames);
        return hero.transform.position;
    }

    [Fact]
    public void GaleRunsJumpsLandsOnAOneWayDropsThroughRollsAndSprintsUpTheSlope()
    {
        GameObject hero = Play.Boot();
        Vector3 start = hero.transform.position;
        Vector3 p = After(hero, "RightArrow", 70);
        // After 70 frames of running she is more than 6 right of the start and within 0.05 of its
        // height, so still on the floor.
        Assert.True(p.x > start.x + 6f && Mathf.Abs(p.y - start.y) < 0.05f);
        After(hero, "", 30);
        // 20 frames of S (jump) lift her over 2.5. 40 idle frames then land her about 3 above the
        // start.
        Assert.True(After(hero, "S", 20).y > start.y + 2.5f);
        p = After(hero, "", 40);
        Assert.InRange(p.y - start.y, 2.9f, 3.1f);   // on the one-way platform
        After(hero, "DownArrow", 30);
        // DownArrow with S falls through the one-way platform. 20 more frames of DownArrow bring
        // her back to the start height.
        p = After(hero, "DownArrow S", 10);
        p = After(hero, "DownArrow", 20);
        Assert.InRange(p.y - start.y, -0.05f, 0.05f); // dropped through it back to the floor
        float x = p.x;
        // LeftShift while crouching rolls her. x was saved at the landing, so the gain of over 4
        // is measured from there.
        After(hero, "DownArrow LeftShift", 10);
        p = After(hero, "DownArrow", 30);
        Assert.True(p.x > x + 4f && Mathf.Abs(p.y - start.y) < 0.05f); // rolled forward
        After(hero, "", 70);
        x = hero.transform.position.x;
        // Sprinting for 60 frames from rest gains over 3.5 in x and over 1.5 in y, a rise that
        // only the slope gives.
        p = After(hero, "LeftShift RightArrow", 60);
        Assert.True(p.x > x + 3.5f && p.y > start.y + 1.5f, p + " " + x); // sprinted up the slope
    }

    [Theory]
    [InlineData(true, "p1_puzzle", 96f)]
    [InlineData(false, "p2_lab", 86f)]
    public void GaleWadesThroughTheShallowPoolAndSlipsOffTheSteepSlope(bool p1, string room, float x)
    {
        GameObject hero = Play.Boot(p1);
        // The same layout sits at x 96 in p1_puzzle and x 86 in p2_lab. Every position below is
        // taken relative to x.
        Play.Run("console load " + room + " 0", "frames 120", "console gis put,gale,vec3(" + (x + 8.5f) + "/12/0)");   // dropped on the ridge's peak
        Vector3 q = After(hero, "", 150);
        // Idling for 150 frames, she must end up more than 2 to either side of the peak and below
        // y 9.
        Assert.True(Mathf.Abs(q.x - x - 8.5f) > 2f && q.y < 9f, "slipped off the peak: " + q);
        Play.Run("console gis put,gale,vec3(" + x + "/8.5/0)", "frames 10");
        float floor = hero.transform.position.y;
        Vector3 p = After(hero, "RightArrow", 50);
        Assert.InRange(p.x, x + 2f, x + 6f);            // in the pool (x+2 to x+6), walking on its floor
        // Compared to 3 decimal places: wading leaves her height unchanged.
        Assert.Equal(floor, p.y, 3);
        // 14 frames of jumping right take her out of the pool onto the slope, and the printed
        // "EXITED WATER!!" confirms the water exit.
        After(hero, "RightArrow S", 14);
        p = After(hero, "", 30);
        Assert.True(p.y > floor + 1f, "landed on the slope: " + p);
        Assert.Contains("EXITED WATER!!", Play.Printed());
        q = After(hero, "", 60);
        // With no keys held she slides back left and ends within 0.01 of the floor height.
        Assert.True(q.x < p.x && Mathf.Abs(q.y - floor) < 0.01f, "slipped down: " + q);
    }

    [Fact]
    public void GaleClimbsTheLadderAndJumpsOffOntoThePlatform()
    {
        GameObject hero = Play.Boot();
        Play.Run("console load tutorial 4", "frames 60");
        After(hero, "RightArrow", 30);
        // UpArrow held while walking right grabs the ladder at x about 44.
        Vector3 p = After(hero, "RightArrow UpArrow", 90);
        Assert.InRange(p.x, 43.8f, 44.2f);
        p = After(hero, "UpArrow", 100);
        Assert.InRange(p.y, 8.3f, 8.7f);              // held at the ladder's top, not falling
        Assert.InRange(After(hero, "", 30).y, 8.3f, 8.7f);
        // A jump, then 10 frames of RightArrow, carry her onto the platform at y about 10.4.
        After(hero, "S", 10);
        After(hero, "RightArrow", 10);
        p = After(hero, "", 40);
        Assert.InRange(p.x, 43.5f, 48.5f);
        Assert.InRange(p.y, 10.3f, 10.5f);            // standing on the platform
        Transform ladder = Play.Find("moving_ladder").transform;
        // The director's name map holds the same transform that Find returns.
        Assert.Equal(ladder, PT2.director.name_transform_map["moving_ladder"]);
        After(hero, "RightArrow", 76);                  // off the platform's end, down beside the moving ladder
        After(hero, "", 150);
        After(hero, "UpArrow S", 20);                   // jump into it as it comes by
        p = After(hero, "UpArrow", 50);
        Assert.InRange(p.y, 8.7f, 9.1f);              // caught it and climbed to its top
        // dx is the ladder-to-Gale offset. After 30 frames she has moved over 0.3 while the offset
        // stays within 0.05, so she moves with the ladder.
        float x = p.x, dx = ladder.position.x - p.x;
        p = After(hero, "", 30);
        Assert.InRange(p.y, 8.7f, 9.1f);
        Assert.True(Mathf.Abs(p.x - x) > 0.3f);         // rides along with it
        Assert.InRange(ladder.position.x - p.x, dx - 0.05f, dx + 0.05f);
    }

    [Fact]
    public void GaleBouncesOffTheSpider()
    {
        GameObject hero = Play.Boot();
        Play.Run("console load p2_lab", "frames 90");
        Transform spider = PT2.director.name_transform_map["spider"];
        After(hero, "RightArrow", 100);
        After(hero, "RightArrow S", 20);
        float prev = hero.transform.position.y, low = -1f, peak = -1f;
        bool falling = false;
        // y is sampled every 2 frames for at most 48 frames. falling is set once y drops, and the
        // loop stops at the first rise of over 0.05 after that. low is then the bottom of the fall
        // and peak the first point after the bounce. Both stay at -1 if she never bounces.
        for (int i = 0; i < 24 && peak < 0f; i++)
        {
            float y = After(hero, "RightArrow", 2).y;
            if (y < prev) falling = true;
            else if (falling && y > prev + 0.05f) { low = prev; peak = y; }
            prev = y;
        }
        Assert.True(low > spider.position.y + 1f);      // turned back up in the air, on top of the spider
        Assert.True(peak > low);
        Vector3 p = After(hero, "", 60);
        Assert.True(p.x < spider.position.x - 0.5f);     // repelled back, landed beside it
        Assert.True(spider.gameObject.activeInHierarchy);
    }

    [Fact]
    public void GaleLiftsTheCrateOverHerHeadAndThrowsItAway()
    {
        GameObject hero = Play.Boot(true);
        Play.Run("console load p1_village", "frames 90", "console gis put,gale,tmx(32.3/119)", "frames 30");
        Transform crate = Play.Find("crate").transform;
        // R held for 20 frames grabs the crate, and adding UpArrow lifts it to within 0.1 of her x
        // and more than 1.2 above her.
        After(hero, "R", 20);                         // grab
        Vector3 p = After(hero, "R UpArrow", 50);      // lift it over her head
        Assert.InRange(crate.position.x - p.x, -0.1f, 0.1f);
        Assert.True(crate.position.y > p.y + 1.2f);
        After(hero, "", 20);
        Assert.InRange(crate.position.y - hero.transform.position.y, 1.2f, 1.6f); // still carried
        // A 4-frame D throws the crate. 40 frames later it is over 5 to her right, near ground
        // height, and inactive.
        After(hero, "D", 4);
        p = After(hero, "", 40);
        Assert.True(crate.position.x > p.x + 5f, crate.position + " " + p);     // flew away to the right
        Assert.InRange(crate.position.y, p.y - 0.5f, p.y + 0.2f);                 // down on the ground
        Assert.False(crate.gameObject.activeInHierarchy);                         // and broke there
    }
}
