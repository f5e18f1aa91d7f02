/*
 * Drives a bee hazard that flies in a straight line at a set velocity and fades in and out over an
 * 8 second life. It dies with a particle burst when it touches another creature, a tree or trunk,
 * or a player bullet. Init must run first, since Update and Die use the renderer and map it
 * stores.
 */
using UnityEngine;
using DG.Tweening;

public class Bee : Actor
{
    private enum State
    {
        Idle,
        Moving,
    }

    public Vector3 velocity = Vector3.zero;
    private float timer = 0f;
    private float moveDuration = 8f;
    public bool HitOnce { get; set; }
    private Transform view;
    private MeshRenderer meshRenderer;
    private Map map;
    private State state = State.Moving;

    #region ACTOR CALLBACK
    public void Init(Map map)
    {
        actorType = ActorType.Bee;
        this.map = map;
        // The mesh lives on a child named default; its renderer drives the fade and its local Y
        // drives the bob.
        view = transform.FindChild("default");
        meshRenderer = view.GetComponent<MeshRenderer>();

        var origY = view.transform.localPosition.y;
        // An endless bob of 0.3 units up and back, 0.4 s each way, separate from the 1.1x scale
        // pulse on the root.
        Utils.Make(DOTween.Sequence(), view.transform.DOLocalMoveY(origY + 0.3f, 0.4f), view.transform.DOLocalMoveY(origY, 0.4f)).SetLoops(-1);
        Utils.Make(DOTween.Sequence(), transform.DOScale(Vector3.one * 1.1f, 0.25f), transform.DOScale(Vector3.one * 1.0f, 0.25f)).SetLoops(-1).SetEase(Ease.Linear);
        // Starts fully transparent so the first frames of Update fade it in.
        meshRenderer.material.color = new Color(1, 1, 1, 0);
    }

    void Update()
    {
        if (state == State.Moving)
        {
            timer += Time.deltaTime;
            transform.position += velocity * Time.deltaTime;
            meshRenderer.material.color = new Color(1, 1, 1, Mathf.Min(timer * 2, 1));

            // alpha = min(timer·2, (8 − timer)·2, 1), so the bee fades in over 0.5 s and is opaque
            // until 7.5 s. At timer 7.75 the alpha is 0.5, and it reaches 0 at 8 s.
            var rate = (moveDuration - timer) * 2;
            meshRenderer.material.color = new Color(1, 1, 1, Mathf.Min(rate, Mathf.Min(timer * 2, 1)));

            // Timer is strictly past 8 s here, after the alpha has already reached zero.
            if (timer > moveDuration)
            {
                Destroy(gameObject);
            }
        }
    }

    public void Die()
    {
        var pars = GameObject.Instantiate<GameObject>(Singleton<ResKeeper>.Inst.BeeDeathParticle).GetComponent<ParticleSystem>();
        pars.transform.SetParent(map.transform);
        pars.transform.position = transform.position;
        pars.Play();
        Destroy(this.gameObject);
        // The particle object is parented to the map, not the bee, so it survives the bee's
        // destruction and is removed after its duration.
        Singleton<FuncRunner>.Inst.Run(pars.duration, delegate
        {
            if (pars)
                Destroy(pars.gameObject);
        });
    }

    void OnTriggerEnter(Collider col)
    {
        var tree = col.gameObject.GetComponent<Tree>();
        var trunk = col.gameObject.GetComponent<Trunk>();
        var frog = col.gameObject.GetComponent<Frog>();
        var bee = col.gameObject.GetComponent<Bee>();
        var scorpion = col.gameObject.GetComponent<Scorpion>();
        var snake = col.gameObject.GetComponent<Snake>();

        var bullet = col.gameObject.GetComponent<BulletStraight>();

        if (tree != null)
        {
            Die();
        }
        else if (trunk != null)
        {
            Die();
        }
        else if (frog != null)
        {
            Die();
        }
        else if (bee != null)
        {
            Die();
        }
        else if (scorpion != null)
        {
            Die();
        }
        else if (snake != null)
        {
            Die();
        }
        else if (bullet != null && col.gameObject.layer == LayerMask.NameToLayer("PlayerBullet"))
        {
            Die();
        }
    }
    #endregion ACTOR CALLBACK
}
