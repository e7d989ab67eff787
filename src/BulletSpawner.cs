/*
 * Runs the three timed levels of bullet waves. LevelUp shows a level's title and music, opens a
 * pause in which MedicSpawner may add players, and advances the level counter. Update waits out
 * that pause, then hands each frame to Level1, Level2 or Level3. Those pick patterns by seconds
 * elapsed and call LevelUp when time runs out. The patterns fire through SpawnBullet, and a wave
 * with no players replays the same level.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class BulletSpawner : MonoBehaviour
{
    public GameObject bulletPrefab, levelnamePrefab, joinTextPrefab;
    public AudioClip[] musicTracks;
    private AudioSource sound;

    /// <summary>
    /// Patterns hold their own timers and counters, so ResetPatterns rebuilds them all to start
    /// each level fresh.
    /// </summary>
    Pattern sine, minusSine, highSine, minusHighSine, twoLines, threeLines, fiveLines, easyGap, mediumGap, hardGap;

    private float startTime;
    private float levelPause = 5;

    private int maxContinueCountdown = 5;
    /// <summary>
    /// Drops by one on each LevelUp and is refilled every frame that players are present after a
    /// pause; Start's LevelUp leaves 4, and four restarts with nobody playing bring it to 0 and
    /// back to the title.
    /// </summary>
    private int continueCountdown = 5;

    private int level;
    string[] levelnames;

    MedicSpawner spawner;

    // Start is called before the first frame update
    void Start()
    {
        spawner = FindObjectOfType<MedicSpawner>();
        sound = GetComponent<AudioSource>();

        ResetPatterns();

        levelnames = new string[]{".redundancy.", "..heartbreak..", "...existence...", "~complete~"};

        LevelUp();
    }

    void ResetPatterns()
    {
        sine = new SinePattern(this, 1.5f);
        minusSine = new SinePattern(this, -1.5f);
        highSine = new SinePattern(this, 3);
        minusHighSine = new SinePattern(this, -3);

        twoLines = new LinesPattern(this, 2);
        threeLines = new LinesPattern(this, 3);
        fiveLines = new LinesPattern(this, 5);

        easyGap = new GapsPattern(this, 8);
        mediumGap = new GapsPattern(this, 12);
        hardGap = new GapsPattern(this, 15);
    }

    // Update is called once per frame
    void Update()
    {
        // During the pause players may join and no bullets are fired.
        if (levelPause > 0){
            spawner.allowSpawning = true;
            levelPause -= Time.deltaTime;
            return;
        }
        
        spawner.allowSpawning = false;
        // Stepping level back one before LevelUp replays the same title and timeline; at level 2
        // this shows levelnames[1] and leaves level at 2.
        if (spawner.players.Count <= 0){
            level = Mathf.Max(0, level - 1);
            LevelUp();
        } else {
            continueCountdown = maxContinueCountdown;
        }

        if (level == 4){
            SceneManager.LoadScene("Title");
        }

        if (level == 1){
            Level1();
        } else if (level == 2){
            Level2();
        } else if (level == 3){
            Level3();
        } else {
            Debug.Log("Game complete?!");
        }
    }

    /// <summary>
    /// Shows the card and music for index level, then advances level, so after it 1 to 3 name the
    /// level being played and 4 means all are done.
    /// </summary>
    void LevelUp(){
        continueCountdown--;

        if (continueCountdown == 0){
            SceneManager.LoadScene("Title");
        }

        levelPause = 5;
        startTime = Time.time + levelPause;

        GameObject levelName = Instantiate(levelnamePrefab, Vector3.forward * 8, levelnamePrefab.transform.rotation);
        levelName.GetComponent<TextMeshPro>().text = levelnames[level];
        levelName.GetComponent<Rigidbody>().velocity = Vector3.back * 3;
        if (level < musicTracks.Length){
            sound.clip = musicTracks[level];
            sound.Play();
        }

        if (level < 3){
            GameObject joinText = Instantiate(joinTextPrefab, Vector3.forward * 6.5f, joinTextPrefab.transform.rotation);
            joinText.GetComponent<Rigidbody>().velocity = Vector3.back * 3;
            if (continueCountdown <= 3){
                joinText.GetComponent<TextMeshPro>().text = "fire to join\nreset in " + continueCountdown;
            }
        } else {
            // The final card gets a 10 second pause and drifts more slowly.
            levelPause = 10;
            levelName.GetComponent<Rigidbody>().velocity = Vector3.back * 2;
        }
        
        level++;

        ResetPatterns();
    }

    void Level1(){
        // Whole seconds since the pause ended; the cast truncates, and in the frame of a LevelUp
        // the value is negative, so the first branch runs once.
        int time = (int)(Time.time - startTime);

        if (time <= 10){
            highSine.Update();
        } else if (time <= 20){
            twoLines.Update();
        } else if (time <= 30){
            threeLines.Update();
        } else if (time <= 40){
            easyGap.Update();
        } else if (time <= 45){
            mediumGap.Update();
        } else {
            LevelUp();
        }
    }

    void Level2(){
        int time = (int)(Time.time - startTime);

        if (time < 10){
            sine.Update();
        } else if (time <= 20){
            highSine.Update();
        } else if (time <= 30){
            threeLines.Update();
        } else if (time <= 37){
            mediumGap.Update();
        } else if (time <= 45){
            hardGap.Update();
        } else if (time <= 55){
            easyGap.Update();
            sine.Update();
        } else {
            LevelUp();
        }
    }

    void Level3(){
        int time = (int)(Time.time - startTime);

        if (time < 10){
            highSine.Update();
            minusHighSine.Update();
        } else if (time <= 20){
            sine.Update();
            minusSine.Update();
        } else if (time <= 30){
            sine.Update();
            minusSine.Update();
            highSine.Update();
            minusHighSine.Update();
        } else if (time <= 40){
            fiveLines.Update();
        } else if (time <= 50){
            threeLines.Update();
            easyGap.Update();
        } else if (time < 60){
            fiveLines.Update();
            threeLines.Update();
        } else {
            LevelUp();
        }
    }

    public void SpawnBullet(Vector3 pos, Vector3 vel){
        GameObject bullet = Instantiate(bulletPrefab, pos, Quaternion.identity);
        bullet.GetComponent<Rigidbody>().velocity = vel;
    }
}

/// <summary>
/// Base Update counts nextBullet down to no less than 0, and each subclass fires at 0 and sets its
/// own interval; the timer only runs while a level calls Update.
/// </summary>
abstract class Pattern
{
    protected BulletSpawner spawner;
    protected float nextBullet = 0.1f;

    public virtual void Update()
    {
        nextBullet = Mathf.Max(0, nextBullet - Time.deltaTime);
    }
}

class SinePattern : Pattern
{
    float frequency;

    public SinePattern(BulletSpawner spawner, float frequency)
    {
        this.spawner = spawner;
        this.frequency = frequency;
    }

    public override void Update()
    {
        base.Update();

        if (nextBullet <= 0){
            nextBullet = 0.1f;

            // Bullets move toward -z at 4 while sideways speed swings between -4 and 4; at
            // frequency 1.5 one sweep takes about 4.2 seconds.
            Vector3 vel = Vector3.back * 4 + Vector3.right * Mathf.Sin(Time.time * frequency) * 4;

            spawner.SpawnBullet(Vector3.forward * 6, vel);
        }
    }
}

class LinesPattern : Pattern
{
    int numLines;

    int bulletNum;

    public LinesPattern(BulletSpawner spawner, int numLines)
    {
        this.spawner = spawner;
        this.numLines = numLines;
    }

    public override void Update()
    {
        base.Update();

        if (nextBullet <= 0){
            nextBullet = 0.1f;

            bulletNum += 1;

            Vector3 vel = Vector3.back * 5;

            // For 3 lines, bulletNum 1, 2, 3 give offsets 0, 1, -1, so each lane fires every 0.3
            // seconds, 10/3 units apart, and the set sways up to 3 units.
            float offset = bulletNum % numLines - (numLines - 1) / 2f;
            float distBetween = 10f/numLines;

            Vector3 pos = Vector3.forward * 6 + Vector3.right * offset * distBetween + Vector3.right * Mathf.Sin(Time.time) * 3;

            spawner.SpawnBullet(pos, vel);
        }
    }
}

class GapsPattern : Pattern
{
    int lineSize;

    public GapsPattern(BulletSpawner spawner, int lineSize)
    {
        this.spawner = spawner;
        this.lineSize = lineSize;
    }

    public override void Update()
    {
        base.Update();

        // Integer Random.Range excludes the maximum, so a size 8 row has its gap at 2, 3 or 4.
        int gap = Random.Range(2, lineSize - 3);

        if (nextBullet <= 0){
            nextBullet = 1f;

            Vector3 vel = Vector3.back * 5;

            for (int i = 0; i < lineSize; i++){
                if (i == gap){
                    continue;
                }

                // lineSize / 2 is integer division; for size 8, x runs from about -6.5 to 4.9 in
                // steps of 1.625.
                Vector3 pos = Vector3.forward * 6 + Vector3.right * (i - lineSize / 2) * 13f / lineSize;

                spawner.SpawnBullet(pos, vel);
            }
        }
    }
}
