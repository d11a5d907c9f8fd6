/*
 * Flies one pooled vehicle across the map in an endless loop of random trips. A coroutine polls
 * once a second until vehicles are loaded, the map has a car and the game has started, then spawns
 * the vehicle and calls Fly. Each tween's completion calls Fly again with a new cell, vehicle,
 * offset and delay. Entering gameplay fades the sound, stops the tween and parks the vehicle on
 * the first cell; leaving restarts the loop.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RandomFly : Singleton<RandomFly>
{
    [System.Serializable]
    public struct FlyingVehicle {
        public string VehicleID;
        public float Velocity;
        public AudioClip SoundClip;
    }
    
    public FlyingVehicle[] Vehicles;

    public GameObject VehiclePrefab;

    public RectTransform Layer;

    public Cell[] Cells;
    
    public int MinInterval = 5;
    public int MaxInterval = 15;

    public MapLogic Map;
    public GameController Game;

    public float MaxVerticalOffset;
    
    public AudioSource FlySound;
    /// <summary>
    /// The setter only switches FlySound between full and zero volume. While sound is enabled,
    /// Update then shapes the volume during each flight.
    /// </summary>
    private bool _soundEnabled = true;
    public bool SoundEnabled
    {
        get
        {
            return _soundEnabled;
        }
        set
        {
            if (value)
                FlySound.volume = 1;
            else
                FlySound.volume = 0;
            _soundEnabled = value;
        }
    }

    private GameObject _vehicle;
    private Tweener _vehicleTweener;

    private bool _inGameplay;
    private bool _useHoveringAnimationLoop;
    
    private void Start()
    {
        var map = FindObjectOfType<MapScaler>();
        transform.localScale = map.scaleObject.localScale;
        // A missing preference counts as on.
        SoundEnabled = PlayerPrefs.GetInt("effectSettings", 1) > 0;
        StartCoroutine(WaitForVehiclesLoad());
    }

    IEnumerator WaitForVehiclesLoad()
    {
        while (!VehicleDatabase.isLoaded || Map.carLogic == null || !Game.isGameStarted)
        {
            yield return new WaitForSeconds(1);
        }
        _vehicle = InitVehicle();
        Fly();
        
    }

    public GameObject InitVehicle()
    {
        var vehicle = PoolBoss.Spawn(VehiclePrefab.transform, Layer.position, Quaternion.identity,
            Layer);
        vehicle.SetParent(Layer);
        vehicle.localScale = Vector3.one;
        // Colliders and buttons are turned off so the flying vehicle takes no clicks or hits.
        Collider[] colliders = vehicle.GetComponentsInChildren<Collider>();
        foreach (Collider col in colliders){
            col.enabled = false;
        }
        Button[] buttons = vehicle.GetComponentsInChildren<Button>();
        foreach (Button button in buttons){
            button.enabled = false;
        }
        return vehicle.gameObject;
    }

    public void Fly()
    {
        if (Vehicles.Length == 0)
        {
            Debug.LogError("No aircrafts set for random fly");
            return;
        }
        if (Cells.Length == 0)
        {
            Debug.LogError("No waypoints set for random fly");
            return;
        }
        var currentIndex = Random.Range(0, Cells.Length);
        var current = Cells[currentIndex];
        // The same offset is added to both ends, so the path runs parallel to the line from the
        // cell to its nextCell.
        var randomOffset = Random.Range(-MaxVerticalOffset, MaxVerticalOffset);
        var offset = new Vector3(0, randomOffset, 0);
        var startPosition = current.transform.position + offset;
        var endPosition = current.nextCell.transform.position + offset;
        // Converted into the parent's space because the tween below moves localPosition.
        var localEndPosition = _vehicle.transform.parent.InverseTransformPoint(endPosition);

        currentIndex = Random.Range(0, Vehicles.Length);
        var randomVehicle = Vehicles[currentIndex];
        
        var vehicleLogic = _vehicle.GetComponent<CarLogic>();
        // The handler is taken off before it is added again, so each flight keeps one
        // subscription.
        vehicleLogic.RandomFly = true;
        vehicleLogic.SetPos(current);
        vehicleLogic.SelectCar(randomVehicle.VehicleID, Map.useSnow, false, false, true, true);
        vehicleLogic.CarImage.color = Color.white;
        vehicleLogic.HoveringAnimationLoopComplete -= HoveringStepComplete;
        vehicleLogic.HoveringAnimationLoopComplete += HoveringStepComplete;
        
        // Only this vehicle ID uses hover-loop sound, which plays from HoveringStepComplete
        // instead of 1.5 s after the flight starts.
        if (randomVehicle.VehicleID == "a_hotairballoon")
            _useHoveringAnimationLoop = true;
        else
            _useHoveringAnimationLoop = false; 
        
        // The integer Range excludes the maximum, so the defaults give a wait of 5 to 14 whole
        // seconds before the flight.
        var delay = Random.Range(MinInterval, MaxInterval);

        FlySound.clip = randomVehicle.SoundClip;
        
        _vehicle.transform.position = startPosition; /* start position */

        _vehicle.transform.DOMove(startPosition, 0);
        
        // Speed based, so Velocity is a rate and the trip length sets the duration. OnComplete
        // calling Fly is what makes the loop endless.
        _vehicleTweener =
        _vehicle.transform.DOLocalMove(localEndPosition,
                randomVehicle.Velocity /* velocity */).SetSpeedBased().SetDelay(delay).
            OnComplete(Fly)
            .SetEase(Ease.Linear)
            .OnStart(() =>
            {
                if (!_useHoveringAnimationLoop)
                    FlySound.PlayDelayed(1.5f);
            });
    }

    private void Update()
    {
        if (_inGameplay || _vehicleTweener == null || !_vehicleTweener.IsPlaying())
        {
            return;
        }
        if (!_soundEnabled)
        {
            return;
        }
        var elapsed = _vehicleTweener.ElapsedPercentage(false);
        // Volume rises from 0 to full at the flight's midpoint and falls back: 25% done gives 0.5,
        // and 50% gives 1.
        FlySound.volume = 1 - 2 * Mathf.Abs(0.5f - elapsed);
    }

    public void OnGameplayEnter()
    {
        _inGameplay = true;
        // The fade runs over one second before KillFly stops the flight.
        FlySound.DOFade(0, 1)
            .OnComplete(KillFly);
    }

    private void KillFly()
    {
        FlySound.Stop();
        SoundEnabled = false;
        _vehicleTweener.Kill();
        _vehicle.GetComponent<CarLogic>().SetPos(Cells[0]);
    }

    public void OnGameplayLeave()
    {
        KillFly();
        _inGameplay = false;
        FlySound.Stop();
        // Sound goes back to the global effects setting, not to its state before gameplay.
        SoundEnabled = SoundManager.playEffects;
        Fly();
    }

    private void HoveringStepComplete(int loopCounter)
    {
        if (!_useHoveringAnimationLoop)
            return;
        // Only the first hover loop, counter 0, starts the sound.
        if (loopCounter != 0)
            return;
        FlySound.Play();
    }
}
