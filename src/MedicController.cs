/*
 * Drives one player's medic: Update reads its input slot and ticks the cooldowns, FixedUpdate
 * turns input into velocity and pushes close medics apart, and collisions lead to Damage or
 * Repair. Kill removes the medic through MedicSpawner.
 */
using System.Collections.Generic;
using UnityEngine;
using SinputSystems;
using UnityEngine.SceneManagement;

public class MedicController : MonoBehaviour
{
    public InputDeviceSlot slot;
    public GameObject healBulletPrefab;

    private Rigidbody body;

    private float horizontal, vertical;

    private float speed = 6;
    private float invulnTime = 0.4f;
    private float fireTime = 1.5f;
    private float repairedTime = 0.1f;

    public GameObject[] shards;

    private int maxDamage = 5;
    private int damage;
    private float invuln;
    private float fireTimer;
    private float repairedTimer;

    public Material material;

    private ParticleSystem particles;

    private MedicSpawner spawner;

    public AudioClip explode, damaged;

    // Start is called before the first frame update
    void Start()
    {
        body = GetComponent<Rigidbody>();
        particles = GetComponentInChildren<ParticleSystem>();

        // MedicSpawner sets material right after Instantiate, before Start runs, so every child
        // renderer takes that player's material.
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach(Renderer ren in renderers){
            ren.sharedMaterial = material;
        }

        spawner = FindObjectOfType<MedicSpawner>();
    }

    // Update is called once per frame
    void Update()
    {
        // Closes 10% of the gap to 0.25 each frame, so the 0.01 scale MedicSpawner gives new
        // medics grows in.
        transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * 0.25f, 0.1f);

        // MedicSpawner assigns gamepad16 to whoever joined with FireP2Keyboard; that medic reads
        // P2Keyboard actions from the keyboard slot.
        bool p2 = slot == InputDeviceSlot.gamepad16;
        string tag = p2 ? "P2Keyboard" : "";
        InputDeviceSlot sl = p2 ? InputDeviceSlot.keyboard : slot;

        horizontal = Sinput.GetAxisRaw("Horizontal" + tag, sl);
        vertical = Sinput.GetAxisRaw("Vertical" + tag, sl);

        invuln = Mathf.Max(0, invuln - Time.deltaTime);
        fireTimer = Mathf.Max(0, fireTimer - Time.deltaTime);
        repairedTimer = Mathf.Max(0, repairedTimer - Time.deltaTime);
        if (Sinput.GetButton("Fire" + tag, sl)){
            Fire();
        }
    }

    private void FixedUpdate() {
        body.velocity = new Vector3(horizontal, 0, vertical) * speed;

        foreach(MedicController other in spawner.players){
            if (other != this){
                // Medics closer than 1 unit each gain speed 3 away from one another on top of
                // their input.
                if (Vector3.Distance(transform.position, other.transform.position) < 1){
                    body.velocity += (transform.position - other.transform.position).normalized * speed / 2;
                }
            }
        }
        
    }

    void Fire(){
        if (fireTimer <= 0){
            // Holding Fire calls this every frame; the 1.5 second timer limits it to one heal
            // bullet per interval.
            fireTimer = fireTime;

            GameObject healBullet = Instantiate(healBulletPrefab, transform.position, Quaternion.identity);
            HealBullet script = healBullet.GetComponent<HealBullet>();
            script.firedBy = this;
            Rigidbody bulletBody = script.GetComponent<Rigidbody>();
            bulletBody.velocity = Vector3.forward * 5;
            bulletBody.angularVelocity = new Vector3(0, 1, 0);

            bulletBody.GetComponentInChildren<Renderer>().material = material;
        }
    }

    void Damage(Collision collision){
        if (invuln > 0){
            return;
        }
        damage++;
        invuln = invulnTime;

        // With 5 shards, hits 1 to 4 hide shards 0 to 3 and play the damaged sound; hit 5 hides
        // shard 4 and reaches maxDamage.
        if (damage > 0 && damage <= shards.Length){
            particles.Emit(20);
            shards[damage - 1].SetActive(false);
        }

        if (damage >= maxDamage){
            Kill();
        } else {
            particles.gameObject.GetComponent<AudioSource>().PlayOneShot(damaged);
        }
    }

    void Repair(HealBullet by){
        if (repairedTimer > 0){
            return;
        }
        repairedTimer = repairedTime;
        damage = Mathf.Max(0, damage - 1);
        // Restores the shard hidden when damage last rose past this value: damage 3 becomes 2 and
        // shards[2] returns.
        if (damage >= 0 && damage < shards.Length){
            shards[damage].SetActive(true);
        }
        Destroy(by.gameObject);
    }

    void Kill(){
        // Unparenting lets the burst and sound outlive the destroyed medic; they go 10 seconds
        // later.
        particles.transform.parent = null;
        particles.transform.localScale *= 5;
        particles.Emit(80);
        particles.gameObject.GetComponent<AudioSource>().PlayOneShot(explode);
        Destroy(particles.gameObject, 10);
        // Freeing the slot lets that device join again, and the shorter players list is what
        // BulletSpawner checks.
        spawner.Remove(this);
        Destroy(gameObject);
    }

    private void OnCollisionEnter(Collision collision) {
        Bullet bullet = collision.transform.GetComponent<Bullet>();
        if (bullet){
            Destroy(bullet.gameObject);
            Damage(collision);
        }

        HealBullet hb = collision.transform.GetComponent<HealBullet>();
        if (hb){
            if (hb.firedBy == this){
                // A medic's own heal bullets stop colliding with it, so it cannot heal itself.
                Physics.IgnoreCollision(collision.contacts[0].thisCollider, collision.contacts[0].otherCollider);
            } else {
                Repair(hb);
            }
        }
    }
}
