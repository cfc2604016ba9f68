/*
 * Shows a trapped dog in a random colour that yelps until a coin the player dropped enters its
 * trigger. Then it releases the tree, bounces the coin, spawns a free Dog in the same colour and
 * removes the trapped sprite. The freed flag and the colour are saved, and loading a freed spawn
 * repeats the release without spawning a dog.
 */
using UnityEngine;

public class DogSpawn : MonoBehaviour, IPersistent
{
  public Dog dogPrefab;

  public AudioEmitter dogFreedSound;
  
  [Header("Links")]
  public SpriteFX trappedDog;

  public Color[] colorOptions;

  public PoolSpawner dustSpawner;

  public AudioEmitter yelpSound;
  public float yelpSoundInterval;

  public Rigidbody2D tree;

  private Collider2D _collider;
  private Color _dogColor;
  private bool _dogFreed;

  #region Unity Lifecycle

  private void Awake()
  {
    _collider = Require.Component<Collider2D>(this);

    _dogColor = colorOptions[Random.Range(0, colorOptions.Length)];
    trappedDog.recolorB = _dogColor;
  }

  private void OnEnable()
  {
    StartCoroutine(SoundInterval());
  }

  private System.Collections.IEnumerator SoundInterval()
  {
    while (!_dogFreed)
    {
      yelpSound.Play(transform.position);
      // Each gap is yelpSoundInterval scaled by 0.5 to 1.5. The loop ends at its next check after
      // the dog is freed.
      yield return new WaitForSeconds(yelpSoundInterval * Random.Range(0.5f, 1.5f));
    }
  }

  private void OnTriggerEnter2D(Collider2D other)
  {
    if (_dogFreed) return;

    var coin = other.GetComponent<Coin>();
    if (coin != null && coin.droppedByPlayer)
    {
      dogFreedSound.Play(transform.position);
      
      // Release the tree
      tree.isKinematic = false;

      // Bounce the coin away
      var coinRb = coin.GetComponent<Rigidbody2D>();
      // Keeps x and reverses y at 90%: a velocity of (3, -5) becomes (3, 4.5).
      coinRb.velocity = Vector2.Scale(coinRb.velocity, new Vector2(1, -0.9f));

      // Disabling the trigger keeps further coins from reaching this handler.
      _collider.enabled = false;

      var dog = Instantiate(dogPrefab);
      dog.transform.position = trappedDog.transform.position + new Vector3(0.1f, 0.875f, -0.01f);
      dog.transform.SetParent(transform.parent);
      // Set after Instantiate so it overrides the grey the Dog sets in Awake.
      dog.color = _dogColor;

      dustSpawner.Spawn();

      _dogFreed = true;
      Destroy(trappedDog.gameObject);
    }
  }

  #endregion

  #region Save/Load/Clear

  object IPersistent.RetrieveData()
  {
    return new DogSpawnData
    {
      dogFreed = _dogFreed,
      dogColor = _dogColor
    };
  }

  void IPersistent.ApplyData(object data)
  {
    var dogData = data as DogSpawnData;

    _dogFreed = dogData.dogFreed;
    trappedDog.recolorB = _dogColor = dogData.dogColor;

    if (_dogFreed)
    {
      tree.isKinematic = false;
      _collider.enabled = false;
      Destroy(trappedDog.gameObject);
    }
  }

  #endregion
}

[System.Serializable]
public class DogSpawnData
{
  public bool dogFreed;
  public SerializableColor dogColor;
}
