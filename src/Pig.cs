/*
 * Runs one enemy whose behaviour is chosen by the pigType string: it handles collision damage,
 * death and any per-type skill. Awake sets up the type's extras: three orbiting objects for
 * CapPig, a side-mounted object for BangPig, or a repeating bucket-making timer for BucketPig.
 * Update then drives the orbit, or BangPig's proximity-triggered jump, every frame.
 * OnCollisionEnter2D turns the other body's mass and the impact speed into damage on pigBlood,
 * swaps to the hurt sprite once, and calls Dead at zero. The bucket chain runs on Invoke timers:
 * CreateBucket, then StopCreateBucket, then Attack, which turns a random "Pig"-tagged object into
 * a tougher "SoldierPig".
 */
using System.Collections.Generic;
using UnityEngine;

public class Pig : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    public Sprite hurtSprite;
    public Sprite capHurtSprite; //大帽子猪落点受伤替换的图片
    public GameObject boomPrefab; //死亡破裂的预制体
    //血量
    public float pigBlood = 50f;
    /// <summary>
    /// Threshold for the hurt state: once pigBlood is at or below this but still above zero, the
    /// hurt sprite and sound are applied.
    /// </summary>
    public float hurtBlood = 25f;

    /// <summary>
    /// Set on the first drop into the hurt range so the sprite swap and hurt sound happen only
    /// once.
    /// </summary>
    private bool isHurt = false; //是否受伤
    /// <summary>
    /// Set by BangPig's first proximity trigger and never cleared in this class, so a BangPig jumps
    /// at most once.
    /// </summary>
    private bool isSkilled = false; //是否使用技能
    /// <summary>
    /// True from the BangPig trigger until UseBangOver runs 0.2 s later; while it is true, Update
    /// spins bangObj.
    /// </summary>
    private bool isSkilledDown = false; //技能使用时间
    public bool isPig; //区分是否是猪的标志

    public string pigType; //辨别UFO类型的标志
    public GameObject[] skillObjects; //用于放置技能的物体和物体类型
    /// <summary>
    /// Holds CapPig's three orbiters so Attack can move them and Dead can destroy them; BangPig
    /// gets an empty list, and other types leave it null.
    /// </summary>
    private List<GameObject> skillObjs;

    /// <summary>
    /// Chooses the side for bangObj's placement and tilt, for its spin direction and for the jump
    /// direction.
    /// </summary>
    private bool isLeft = false; //猪左边还是右边出生

    //音效
    public AudioSource hurtClip;
    public AudioSource dead;
    public AudioSource plantClip;

    //脚本变量
    public CircleCollider2D collider2D;
    private Rigidbody2D rb;

    //猪的技能面板改变
    private GameObject bangObj;

    //制作水桶的动画
    private Animator anim;
    /// <summary>
    /// Gate checked by each repeating CreateBucket call; Attack clears it when it found at most one
    /// normal pig, so every later repeat does nothing.
    /// </summary>
    private bool isCreateBucket; //记录场景内是否还存在小猪。
    /// <summary>
    /// True from the start of a bucket animation until Attack runs; while it is true, Plant and
    /// Bullet hits do zero damage.
    /// </summary>
    private bool isDoingCreateBucket; //是否正在制作水桶。

    //音效处理
    public AudioSource createBucketClip;
    public AudioSource bucketClip;
    public AudioSource hitClip;

    // Start is called before the first frame update
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        collider2D = GetComponent<CircleCollider2D>();
        rb = GetComponent<Rigidbody2D>();
        anim = GetComponent<Animator>();
    }

    private void Awake()
    {
        // CapPig orbiters start 2 units above the pig and at (+1, -1) and (-1, -1), since cos 60°
        // × 2 = 1, all turned -90° from the pig's rotation.
        if (pigType == "CapPig")
        {
            skillObjs = new List<GameObject>();
            GameObject g1 = Instantiate(skillObjects[0], transform.position + new Vector3(0f, 2f, 0f), Quaternion.Euler(transform.eulerAngles + new Vector3(0f, 0f, -90f)));
            GameObject g2 = Instantiate(skillObjects[1], transform.position + new Vector3(Mathf.Cos(60f * Mathf.Deg2Rad) * 2, -1f, 0f), Quaternion.Euler(transform.eulerAngles + new Vector3(0f, 0f, -90f)));
            GameObject g3 = Instantiate(skillObjects[2], transform.position + new Vector3(Mathf.Cos(60f * Mathf.Deg2Rad) * -2, -1f, 0f), Quaternion.Euler(transform.eulerAngles + new Vector3(0f, 0f, -90f)));
            skillObjs.Add(g1);
            skillObjs.Add(g2);
            skillObjs.Add(g3);
        }else if(pigType == "BangPig")
        {
            skillObjs = new List<GameObject>();


            // The integer Random.Range(0, 2) returns 0 or 1, so each side has an even chance.
            if (Random.Range(0, 2) >= 1)
            {
                isLeft = true;
            }

            if (isLeft)
            {
                // Placed one collider radius to the chosen side and tilted 25° outward; parenting
                // below keeps it moving with the pig.
                bangObj =  Instantiate(skillObjects[0], transform.position + new Vector3(-collider2D.radius, 0f, 0f),Quaternion.Euler(transform.eulerAngles + new Vector3(0f, 0f, -25f)));
            }
            else
            {
                bangObj = Instantiate(skillObjects[0], transform.position + new Vector3(collider2D.radius, 0f, 0f), Quaternion.Euler(transform.eulerAngles + new Vector3(0f, 0f, 25f)));
            }
            bangObj.transform.parent = this.transform;
        }else if(pigType == "BucketPig")
        {
            isCreateBucket = true;
            // The timer is scheduled only if at least one "Pig"-tagged object exists when Awake
            // runs.
            GameObject[] goArr = FindPigNormal(); //寻找场景内是否还存在着普通猪
            if(goArr != null && goArr.Length != 0)
            {
                float firstTime = 5f;
                float time = 2.884f;
                // First call at 5 s, then every 7.884 s. Within each cycle, StopCreateBucket fires
                // at +2.334 s and Attack at +2.884 s, so the next start comes 5 s after each
                // bucket is made.
                InvokeRepeating("CreateBucket", firstTime, time + firstTime);
            }
            
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        float relativeVelocity = collision.relativeVelocity.magnitude; //获得撞击速度的绝对值
        // Null when the other object has no Rigidbody2D; the weight then keeps its 0.5 default.
        Rigidbody2D otherRigidbody2D = collision.rigidbody;
        float weightNum = 0.5f;
        string colliderTag = "";
        if (collision.transform.tag!= null)
        {
            colliderTag = collision.transform.tag;
        }


        //如果碰撞到了地面或者其他
        if (colliderTag == "Ground" || colliderTag == "Bullet" || colliderTag == "Plant"
            || colliderTag == "Mood" || colliderTag == "Cap" || colliderTag == "Egg")
        {
            //计算伤害部分
            if (null != otherRigidbody2D)
            {
                if (colliderTag == "Plant")
                {
                    if (pigType == "CapPig")
                    {
                        //碰撞应该有一个音效区别,如果是BossPig的话，应该有一个随机播放碰撞到铁器的声音
                        int randomType = Random.Range(1, 3);

                        // The integer Random.Range(1, 3) gives 1 or 2, an even split between
                        // hitClip and bucketClip.
                        if (randomType == 1)
                        {
                            if (null != hitClip)
                            {
                                AudioPlay(hitClip.clip);
                            }
                        }
                        else
                        {
                            if (null != bucketClip)
                            {
                                AudioPlay(bucketClip.clip);
                            }
                        }
                    }
                    else
                    {
                        if (null != hitClip)
                        {
                            AudioPlay(hitClip.clip);
                        }
                    }


                    //伤害公式,有点难编...
                    Plant planttemp = collision.gameObject.GetComponent<Plant>();

                    if (planttemp.plantType == "BullNut")
                    {
                        // For BullNut the weight is mass²/2: mass 1 gives 0.5 and mass 4 gives 8.
                        // Plant.Attack multiplies BullNut's mass, so this term grows quadratically
                        // after it swells.
                        float massTemp = otherRigidbody2D.mass;
                        float newMass = massTemp / 2f; //设定减免伤害
                        weightNum = massTemp * newMass;
                    }
                    else
                    {
                        if (otherRigidbody2D.mass > 0)
                        {
                            // weightNum stays 0.5 whenever the other body has no Rigidbody2D or
                            // zero mass.
                            weightNum = otherRigidbody2D.mass;
                        }
                    }

                    //在制作水桶的时候，被猪或者炮弹碰到导致停止土豆。
                    if(pigType == "BucketPig" && isDoingCreateBucket)
                    {
                        // Zeroing the plant's velocity and the impact speed makes this hit deal no
                        // damage while a bucket is being made.
                        otherRigidbody2D.velocity = new Vector2(0f, 0f);
                        relativeVelocity = 0f;
                    }

                }
                else
                {
                    // Any other tag with a Rigidbody2D uses that body's mass as the weight,
                    // provided the mass is positive.
                    if (otherRigidbody2D.mass > 0)
                    {
                        weightNum = otherRigidbody2D.mass;
                    }
                }
            }


            // These divisors are chosen by this pig's own pigType. A weight of 3 becomes
            // 0.5 for most pigs, 0.75 for Mood and 0.375 for Egg.
            if (colliderTag == "Ground") //防止地面伤害太大
            {
                if (pigType == "Mood")
                {
                    weightNum /= 4f;
                }
                else if (pigType == "Egg")
                {
                    weightNum /= 8f;
                }
                else
                {
                    weightNum /= 6f;
                }
            }
            else if (colliderTag == "Bullet") //防止炮弹伤害太大
            {
                if (pigType == "CapPig")
                {
                    //碰撞应该有一个音效区别,如果是CapPig的话，应该有一个随机播放碰撞到铁器的声音
                    int randomType = Random.Range(1, 3);

                    if (randomType == 1)
                    {
                        if (null != hitClip)
                        {
                            AudioPlay(hitClip.clip);
                        }
                    }
                    else
                    {
                        if (null != bucketClip)
                        {
                            AudioPlay(bucketClip.clip);
                        }
                    }
                }
                else
                {
                    if (null != hitClip)
                    {
                        AudioPlay(hitClip.clip);
                    }
                }

                // Bullet hits ignore mass and speed: SunFlower bullets deal 1 × 1.15 × 3 = 3.45
                // damage and others 1 × 7 × 3 = 21.
                Bullet bullettemp = collision.gameObject.GetComponent<Bullet>();

                if (bullettemp.bulletType == "SunFlower")
                {
                    weightNum = 1f;
                    relativeVelocity = 1.15f;
                }
                else
                {
                    weightNum = 1f;
                    relativeVelocity = 7f;
                }

                //在制作水桶的时候，被猪或者炮弹碰到导致停止土豆。
                if (pigType == "BucketPig" && isDoingCreateBucket)
                {
                    relativeVelocity = 0f;
                }
            }
            else if (colliderTag == "Mood")
            {
                // A Mood body of mass 13 ends up with weight 1, so its damage is three times the
                // impact speed.
                weightNum /= 13f;
            }
            else if (colliderTag == "Egg")
            {
                // CapPig and BucketPig take a fixed weight of 10 from Egg hits, an Egg-type pig
                // takes none, and other types keep the mass-based weight.
                if(pigType == "CapPig")
                {
                    weightNum = 10f;
                }else if(pigType == "BucketPig")
                {
                    weightNum = 10f;
                }else if(pigType == "Egg")
                {
                    weightNum *= 0f;
                }
            }else if(colliderTag == "Cap")
            {
                // Only Mood and Egg types are hurt by Cap objects, for a flat 25 × 1 × 3 = 75
                // damage; every other type takes zero.
                if(pigType == "Mood" || pigType == "Egg")
                {
                    weightNum = 25f;
                    relativeVelocity = 1f;
                }
                else
                {
                    weightNum = 0f;
                }
            }

            // Example: a 3-mass Mood hitting at speed 4 gives weight 3/13 ≈ 0.23 and damage ≈ 0.23
            // × 4 × 3 ≈ 2.8.
            float damage = weightNum * relativeVelocity * 3f;

            //扣血
            pigBlood -= damage;

            //小帽猪和水桶猪特别显示一下血量
            if (pigType == "CapPig" || pigType == "BucketPig")
            {
                print("boss血量：" + pigBlood);
            }


            // With the defaults of 50 blood and a hurt threshold of 25, a pig goes hurt after 25
            // damage and dies at 50.
            if (pigBlood <= 0)
            {
                Dead();
            }
            else if (pigBlood <= hurtBlood && pigBlood > 0)
            {
                if (isHurt)
                {
                    if(pigBlood <= 0f)
                    {
                        Dead();
                    }
                }
                else
                {
                    // The flag makes later hits in the hurt range skip the sprite swap and the
                    // sound.
                    isHurt = true;
                    if(null != hurtSprite && null != spriteRenderer)
                    {
                        spriteRenderer.sprite = hurtSprite;
                    }

                    //受伤的音效
                    if (null != hurtClip)
                    {
                        AudioPlay(hurtClip.clip);
                    }
                }
            }
        }else if (colliderTag == "Pig" || colliderTag == "SuperPig" || colliderTag == "SoldierPig")
        {
            // Contact with pig-tagged bodies does no damage; it only makes an Egg-type pig remove
            // itself 0.1 s later.
            if(null != otherRigidbody2D)
            {
                if(pigType == "Egg")
                {
                    print("蛋消失");
                    Invoke("Dead", 0.1f);
                }
            }
            
        }
    }

    private void Update()
    {
        if (pigType == "CapPig")
        {
            // CapPig orbiting runs every frame through Attack, not as a one-off skill.
            Attack();
        }
        else if (pigType == "BangPig")
        {
            // Every frame scans all Plant and Bullet tags; a plant within 3 units or a bullet
            // within 4 triggers the jump, and isSkilled keeps later matches from firing it again.
            GameObject[] plantObjs = GameObject.FindGameObjectsWithTag("Plant");
            GameObject[] bulletObjs = GameObject.FindGameObjectsWithTag("Bullet");

            for(int i = 0; i < plantObjs.Length; i++)
            {
                if(Vector3.Distance(transform.position, plantObjs[i].transform.position) <= 3f && !isSkilled)
                {
                    isSkilled = true;
                    isSkilledDown = true;
                    Attack();
                }
            }


            for(int i = 0; i < bulletObjs.Length; i++)
            {
                if (Vector3.Distance(transform.position, bulletObjs[i].transform.position) <= 4f && !isSkilled)
                {
                    isSkilled = true;
                    isSkilledDown = true;
                    Attack();
                }
            }

            if (isSkilledDown)
            {
                if (isLeft)
                {
                    // Spins around its own position at 300°/s during the 0.2 s window, about 60°,
                    // counter-clockwise on the left side and clockwise on the right.
                    bangObj.transform.RotateAround(bangObj.transform.position, Vector3.forward, 300f * Time.deltaTime);
                }
                else
                {
                    bangObj.transform.RotateAround(bangObj.transform.position, Vector3.forward, -300f * Time.deltaTime);
                }
            }
        }
    }


    private void Dead()
    {
        if (isPig)
        {
            // Only objects flagged isPig are tracked in GameManager's pig list.
            GameManager.instance.pigs.Remove(this);
        }

        if(pigType == "CapPig")
        {
            //销毁自旋物体，因为是Pig的子项(挂在Plane)，不是直接挂在Instantiate处，如果主体销毁，子项仍然存在
            for(int i = 0 ; i < skillObjs.Count; i++)
            {
                if(null != skillObjs[i])
                {
                    Destroy(skillObjs[i]);
                }
            }
        }

        // Destroy takes effect at the end of the frame, so transform.position is still readable
        // for the sound and burst below.
        Destroy(gameObject); //自己销毁自己

        //音效&&破裂特效
        if (null != dead)
        {
            AudioPlay(dead.clip);
        }
        if(null != boomPrefab)
        {
            //如果挂载了实体预制件的化，那么就直接生成即可。
            Instantiate(boomPrefab, this.transform.position, Quaternion.identity);
        }

    }

    private void Attack()
    {
        if(pigType == "CapPig")
        {
            //处理Attack事件
            if (null != skillObjs[0])
            {
                // Each orbiter circles the pig at 140°/s while spinning on its own axis at
                // -300°/s; the null checks skip orbiters that are already gone.
                skillObjs[0].transform.RotateAround(transform.position, Vector3.forward, 140f * Time.deltaTime);
                skillObjs[0].transform.RotateAround(skillObjs[0].transform.position, Vector3.forward, -300f * Time.deltaTime);
            }
            if (null != skillObjs[1])
            {
                skillObjs[1].transform.RotateAround(transform.position, Vector3.forward, 140f * Time.deltaTime);
                skillObjs[1].transform.RotateAround(skillObjs[1].transform.position, Vector3.forward, -300f * Time.deltaTime);
            }
            if (null != skillObjs[2])
            {
                skillObjs[2].transform.RotateAround(transform.position, Vector3.forward, 140f * Time.deltaTime);
                skillObjs[2].transform.RotateAround(skillObjs[2].transform.position, Vector3.forward, -300f * Time.deltaTime);
            }
        }else if(pigType == "BangPig")
        {
            if(bucketClip != null)
            {
                AudioPlay(bucketClip.clip);
            }

            // Closes the spin window that Update uses, 0.2 s after the trigger.
            Invoke("UseBangOver", 0.2f);

            if (null != bangObj)
            {
                if (isLeft)
                {
                    // Snaps bangObj back to one collider radius beside the pig before the jump.
                    bangObj.transform.position = transform.position + new Vector3(-collider2D.radius, 0f, 0f);
                }
                else
                {
                    bangObj.transform.position = transform.position + new Vector3(collider2D.radius, 0f, 0f);
                }
            }

            float jumpFactor = Random.Range(1f, 1.35f); //系数
            if (isLeft)
            {
                // The jump is up and toward isLeft's side: at jumpFactor 1 the velocity is (±1,
                // 10), rising to (±1.35, 13.5) near the top of the range.
                rb.velocity = new Vector3(-0.25f, 2.5f, 0f) * 4f * jumpFactor;
            }
            else
            {
                rb.velocity = new Vector3(0.25f, 2.5f, 0f) * 4f * jumpFactor;
            }
       
        }else if(pigType == "BucketPig")
        {
            // Cleared first so that hits count again once the bucket step starts.
            isDoingCreateBucket = false;
            if(bucketClip != null)
            {
                AudioPlay(bucketClip.clip);
            }
            
            //找到场景内存在的普通猪 ， 制造水桶
            GameObject[] goArr = FindPigNormal();
            
            if(goArr != null && goArr.Length != 0)
            {
                int randomIndex = Random.Range(0, goArr.Length);

                if (null != goArr[randomIndex])
                {
                    float radius = goArr[randomIndex].GetComponent<CircleCollider2D>().radius;

                    // The bucket sits up and left by radius/5 on the chosen pig and is tilted 5°
                    // from it; it is then parented so it follows that pig.
                    GameObject bucketObj = Instantiate(skillObjects[0],
                            goArr[randomIndex].transform.position + new Vector3(-radius / 5f, radius / 5f, 0f),
                            Quaternion.Euler(goArr[randomIndex].transform.eulerAngles + new Vector3(0f, 0f, 5f)));
                    //水桶的比例设置
                    bucketObj.transform.parent = goArr[randomIndex].transform;

                    Vector3 targetScale = goArr[randomIndex].transform.localScale;
                    Vector3 bucketScale = bucketObj.transform.localScale;
                    // Scales relative to a target scale of 0.96: a target at 0.96 keeps the
                    // prefab's size, and one at 1.92 doubles it.
                    bucketObj.transform.localScale = bucketScale * (targetScale.x / 0.96f);

                    //克隆出来的Prefab随机生成目标猪
                    goArr[randomIndex].tag = "SoldierPig";
                    Pig boomPig = goArr[randomIndex].GetComponent<Pig>();
                    boomPig.pigBlood += 75f;

                    //添加音效
                    if(null != hitClip)
                    {
                        boomPig.hitClip = hitClip;
                    }
                }
            }
            

            //制造结束后，判断普通猪是否已经没有了或者，本身只有一个，
            //如果只有一个的话
            if(goArr == null || goArr.Length == 1 || goArr.Length == 0)
            {
                // The count is taken before the conversion, so finding one pig means that pig was
                // just converted and none are left.
                isCreateBucket = false; //不允许再次使用
            }
            
        }
    }



    private void UseBangOver()
    {
        isSkilledDown = false;
    }


    private GameObject[] FindPigNormal() //寻找猪，如果猪已经不存在的话...
    {
        GameObject[] goArr = GameObject.FindGameObjectsWithTag("Pig");
        return goArr;
    }



    private void CreateBucket() //动画制作，因为再进行时间停顿的时候会失效，因此先这样解决。
    {
        // One cycle plays build sounds at 1.5 s and 2.65 s, ends the animation at 2.334 s, and
        // StopCreateBucket then calls Attack 0.55 s after that.
        if (isCreateBucket)
        {
            anim.SetBool("isCreateBucket", true);
            isCreateBucket = true; //同一时间只能制作一个水桶猪
            isDoingCreateBucket = true;
            Invoke("CreateBucketAudio", 1.5f); //制造水桶预制体的声音
            Invoke("CreateBucketAudio", 2.65f); //制造水桶预制体的声音
            Invoke("StopCreateBucket", 2.334f); //停止动画
        }    
    }

    private void StopCreateBucket() //将怎么制作的判断放在里面
    {
        anim.SetBool("isCreateBucket", false);
        Invoke("Attack", 0.55f);
    }

    private void CreateBucketAudio()
    {
        if(null != createBucketClip)
        {
            AudioPlay(createBucketClip.clip);
        }
    }

    public void AudioPlay(AudioClip clip)
    {
        // PlayClipAtPoint plays through its own temporary source at that point, so the sound keeps
        // going after this object is destroyed.
        AudioSource.PlayClipAtPoint(clip, transform.position);
    }
}
