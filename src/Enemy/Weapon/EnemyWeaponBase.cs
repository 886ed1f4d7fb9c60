/*
 * Fires timed volleys of bullets in the XY plane of the shared ShipPlane node. Fire arms the
 * weapon and records its position. _PhysicsProcess then waits out Delay and fires one wave every
 * RepeatWait seconds, but only while the stage area reports the weapon as on screen. Each wave
 * spawns NWay bullets fanned around a base direction by GetNWayDirectionXY and adds them under
 * ShipPlane. After Waves waves the weapon stops and emits Signal_FiringFinished.
 */
using bhss.Efx;
using bhss.Enemy.Weapon.Bullet;
using bhss.Game;
using Godot;

namespace bhss.Enemy.Weapon
{
    [Icon("res://src/enemy/weapon/icon/Weapon_icon.png")]
    public partial class EnemyWeaponBase : RayCast3D
    {
        /// <summary>
        /// RAY_CAST takes the heading from the node's own Z rotation. The AIM_SHIP modes replace it
        /// with the direction to the ship, either on the first wave of a Fire only or on every
        /// wave.
        /// </summary>
        public enum BaseDirectionTypeEnum
        {
            RAY_CAST = 0,
            AIM_SHIP_KEEP_FIRST = 1,
            AIM_SHIP_UPDATE_EACH_FIRE = 2,
        }

        /// <summary>
        /// The values are powers of two, so they can be combined, and the result is handed to each
        /// bullet unchanged.
        /// </summary>
        [System.Flags]
        public enum BulletBehaviorEnum
        {
            AIM_SHIP = 1,
            AIM_SHIP_SLOWDOWN = 2,
            STRAIGHT = 4,
            STRAIGHT_SLOWDOWN = 8,
        }

        public enum BulletShapeEnum
        {
            CIRCLE = 0,
            TRIANGLE = 1,
        }
        
        [Export(PropertyHint.Enum)]
        public BulletShapeEnum BulletShape;
        [Export(PropertyHint.Enum)]
        public BulletBehaviorEnum BulletBehavior;
        [Export(PropertyHint.Enum)] 
        public BaseDirectionTypeEnum BaseDirectionType;
        
        
        [Export] 
        public PackedScene BulletScene { get; set; }
        [Export] 
        public PackedScene BulletChargeEfx { get; set; }
        [Export] 
        public PackedScene BulletMuzzleFlashEfx { get; set; }
        
        /// <summary>
        /// Both are compared against accumulated physics delta, so they count seconds.
        /// </summary>
        [Export(PropertyHint.Range, "0,100,1")]
        public int Delay = 1;
        [Export(PropertyHint.Range, "0,100,1")]
        public int RepeatWait = 5;

        /// <summary>
        /// GetNWayDirectionXY spaces neighbouring bullets NWayRotation degrees apart.
        /// NWayRotationIncWave widens or narrows that spacing by its value on each wave.
        /// </summary>
        [Export(PropertyHint.Range, "0,100,1")]
        public int NWay = 1;
        [Export(PropertyHint.Range, "0,90,1")]
        public int NWayRotation = 30;
        [Export(PropertyHint.Range, "-90,90,1")]
        public int NWayRotationIncWave = 0;
        
        [Export(PropertyHint.Range, "0,100,1")]
        public int Waves = 1;
        /// <summary>
        /// A wave's speed is Speed plus SpeedAccelWave times the wave index, clamped to 0..1.
        /// </summary>
        [Export(PropertyHint.Range, "0,10")]
        public float Speed = 0.05f;
        [Export(PropertyHint.Range, "0,10")]
        public float SpeedAccelWave = 0.0f;
        
        /// <summary>
        /// Extra turn per wave, which accumulates: with 10, wave 2 is turned by -20 degrees about
        /// Vector3.Back.
        /// </summary>
        [Export(PropertyHint.Range, "-360,360")]
        public float BaseDirRotationWave = 0f;
        /// <summary>
        /// Total width of the random spread, centred on the computed direction.
        /// </summary>
        [Export(PropertyHint.Range, "0,180,1")]
        public float DirectionRandom = 0f;
        
        [Export] 
        public bool UpdateBaseDirection = true;
        /// <summary>
        /// When true, bullets spawn at the weapon's current global position and the muzzle flash is
        /// parented to the weapon. When false, both use the position captured at Fire.
        /// </summary>
        [Export] 
        public bool ParentPosition = true;
        [Export] 
        public bool ParentRotation = true;

        [Signal]
        public delegate void Signal_FiringFinishedEventHandler();
        
        
        /// <summary>
        /// Stored in ShipPlane-local space. It is captured once per Fire.
        /// </summary>
        private Vector3 _basePosition = Vector3.Zero;
        private Vector3 _baseDirection = Vector3.Zero;

        
        private int _currentWave = 0;
        private double _timerDelay = 0.0f;
        /// <summary>
        /// The repeat timer keeps decreasing between waves, so it goes negative until the next wave
        /// resets it.
        /// </summary>
        private double _timerRepeat = 0.0f;
        private bool _inFire = false;
        /// <summary>
        /// While this is false, no wave fires, but the delay and repeat timers keep counting down.
        /// </summary>
        private bool _isEnteredScreen = false;
        private BasicEfx _bulletMuzzleFlashEfxNode;
        
        private Globals _globals;


        
        
        public override void _Ready()
        {
            // Requires the autoload_globals node; its ShipPlane and Ship are used by every later
            // step.
            _globals = GetNode<Globals>("/root/autoload_globals");

            _timerDelay = Delay;
            _timerRepeat = RepeatWait;

            // Gives _baseDirection an initial heading, which RAY_CAST keeps when
            // UpdateBaseDirection is false.
            UpdateBaseRotation();
            
            ConnectSignals();
            
            PreWarm();
        }
        
        
        /// <summary>
        /// Creates the muzzle flash once so that every wave can restart the same node instead of
        /// instantiating a new one.
        /// </summary>
        private void PreWarm()
        {
            if (BulletMuzzleFlashEfx == null) return;
            _bulletMuzzleFlashEfxNode = BulletMuzzleFlashEfx.Instantiate<BasicEfx>();
            if (ParentPosition)
            {
                AddChild(_bulletMuzzleFlashEfxNode);
                _bulletMuzzleFlashEfxNode.AnimationPlayer.Stop(false);
            }
            else
            {
                _globals.ShipPlane.AddChild(_bulletMuzzleFlashEfxNode);
            }
        }
        
        
        /// <summary>
        /// Restarts the sequence from wave 0, even mid-volley. Because _timerRepeat is zeroed, the
        /// first wave fires as soon as Delay runs out. A new charge effect node is added on every
        /// call.
        /// </summary>
        public void Fire()
        {
            _timerDelay = Delay;
            _timerRepeat = 0.0f;
            _currentWave = 0;
            
            if (BulletChargeEfx != null)
            {
                GD.Print("Bullet charge EFX");
                AddChild(BulletChargeEfx.Instantiate<BasicEfx>());
            }

            _basePosition = _globals.ShipPlane.ToLocal(GlobalPosition);
            
            if (_bulletMuzzleFlashEfxNode != null)
            {
                _bulletMuzzleFlashEfxNode.Position = ParentPosition ? Vector3.Zero : _basePosition;
            }
            
            _inFire = true;
        }

        /// <summary>
        /// Leaves _currentWave as it is; Fire resets it.
        /// </summary>
        public void Stop()
        {
            _inFire = false;
            _timerRepeat = 0.0f;
            _timerDelay = Delay;
        }
        
        /// <summary>
        /// Example with Delay 1, RepeatWait 5, Waves 3: the first wave fires after about 1 s, later
        /// waves follow about 5 s and 10 s after it, then Stop runs and the signal is emitted.
        /// During the delay the method returns early, so _timerRepeat is not reduced.
        /// </summary>
        public override void _PhysicsProcess(double delta)
        {
            if (!_inFire) return;

            if (_timerDelay > 0)
            {
                _timerDelay -= delta;
                return;
            }

            // With Waves at 0 no wave fires, and the finished signal is never emitted.
            if (_currentWave < Waves && _timerRepeat <= 0.0f && _isEnteredScreen)
            {
                if (_bulletMuzzleFlashEfxNode != null)
                {
                    _bulletMuzzleFlashEfxNode.AnimationPlayer.Stop(false);
                    _bulletMuzzleFlashEfxNode.AnimationPlayer.Play("default");
                }
                
                

                // KEEP_FIRST is skipped here because its heading comes from the ship block below.
                // For UPDATE_EACH_FIRE, that block overwrites whatever this call sets.
                if (UpdateBaseDirection && BaseDirectionType != BaseDirectionTypeEnum.AIM_SHIP_KEEP_FIRST)
                {
                    UpdateBaseRotation();
                }

                // Keep-first aims at the ship on the first wave of a Fire and keeps that heading.
                if (BaseDirectionType == BaseDirectionTypeEnum.AIM_SHIP_UPDATE_EACH_FIRE ||
                    (BaseDirectionType == BaseDirectionTypeEnum.AIM_SHIP_KEEP_FIRST && _currentWave == 0))
                {
                    var shipPosition = _globals.Ship.Position;
                    // The weapon position is put in ShipPlane-local coordinates before it is
                    // compared with the ship's Position.
                    var selfPosition = _globals.ShipPlane.ToLocal(GlobalPosition);
                    if (!ParentPosition)
                    {
                        selfPosition = _basePosition;
                    }
                    _baseDirection = selfPosition.DirectionTo(shipPosition);
                }

                // Negated degrees, multiplied by the wave index when applied below.
                float baseWaveRot = Mathf.DegToRad(-BaseDirRotationWave);
                
                for (int i = 0; i < NWay; i++)
                {
                    AbstractBulletBase bullet = BulletScene.Instantiate<AbstractBulletBase>();
                    bullet.Behavior = BulletBehavior;
                    // Example: Speed 0.05 with SpeedAccelWave 0.02 gives 0.11 on wave 3.
                    bullet.Speed = Mathf.Clamp(Speed + SpeedAccelWave * _currentWave, 0.0f, 1.0f);
                    
                    Vector3 dir = GetNWayDirectionXY(NWay, i, _baseDirection,
                        NWayRotation + NWayRotationIncWave * _currentWave);
                    dir = dir.Rotated(Vector3.Back, baseWaveRot * _currentWave);
                    
                    if (DirectionRandom > 0)
                    {
                        // With DirectionRandom 30, the offset is uniform between -15 and +15
                        // degrees.
                        var ran = (float) GD.RandRange(0, DirectionRandom) - DirectionRandom / 2;
                        ran = Mathf.DegToRad(ran);
                        dir = dir.Rotated(Vector3.Back, ran);
                    }
                    
                    bullet.Direction = dir;
                    // The bullet must be in the tree before GlobalPosition can be set below.
                    _globals.ShipPlane.AddChild(bullet);

                    // The position is set after AddChild because GlobalPosition needs the node to
                    // be in the tree. _basePosition is in ShipPlane-local space, the bullet's
                    // parent space, so it is set as Position.
                    if (ParentPosition)
                    {
                        bullet.GlobalPosition = GlobalPosition;
                    }
                    else
                    {
                        bullet.Position = _basePosition;
                    }
                }

                
                
                // The reset is followed by the subtraction at the end of this same frame.
                _timerRepeat = RepeatWait;
                _currentWave += 1;
                if (_currentWave == Waves)
                {
                    Stop();
                    EmitSignal(SignalName.Signal_FiringFinished);
                }
            }

            _timerRepeat -= delta;
        }

        private void ConnectSignals()
        {
            
            // The scene must contain a node with the unique name area. Its enter and exit signals
            // drive _isEnteredScreen.
            var stageArea = GetNode<Area3D>("%area");
            stageArea.Connect(Area3D.SignalName.AreaEntered, new Callable(this, MethodName.OnStageAreaEntered));
            stageArea.Connect(Area3D.SignalName.AreaExited, new Callable(this, MethodName.OnStageAreaExited));
        }
        
        private void UpdateBaseRotation()
        {
            // Uses the local Z rotation; at 0 the heading is (-1, 0, 0).
            _baseDirection = Vector3.Left.Rotated(Vector3.Back, Rotation.Z);
        }
        
        private void OnStageAreaEntered(Area3D area)
        {
            _isEnteredScreen = true;
        }
        private void OnStageAreaExited(Area3D area)
        {
            _isEnteredScreen = false;
        }
        
        
        /// <summary>
        /// Rotating about Vector3.Back keeps the result in the XY plane. The sum of rotations is
        /// clamped at 0, so a negative sum stacks all bullets on one heading. Bullets alternate
        /// sides: n=3, rot=30 gives 0, +30 and -30 degrees, while n=2, rot=30 gives -15 and +15.
        /// </summary>
        private static Vector3 GetNWayDirectionXY(int n, int id, Vector3 baseDirection, float rot)
        {
            rot = Mathf.Clamp(rot, 0, 360);
            if (n % 2 == 1)
            {
                if (id == 0) return baseDirection;
                if (id % 2 != 1)
                {
                    return baseDirection.Rotated(Vector3.Back,
                        -Mathf.DegToRad(rot * id * 0.5f));
                }
                else
                {
                    return baseDirection.Rotated(Vector3.Back,
                        Mathf.DegToRad(rot * (id + 1) * 0.5f));
                }
            }

            // For even counts no bullet sits on the base direction, so the first pair starts half
            // a step to each side.
            var startRot = rot / 2;
            if (id % 2 != 1)
            {
                return baseDirection.Rotated(Vector3.Back,
                    -Mathf.DegToRad(startRot + rot * id * 0.5f));
            }
            else
            {
                return baseDirection.Rotated(Vector3.Back,
                    Mathf.DegToRad(startRot + rot * (id - 1) * 0.5f));
            }
        }
        
    }
    
}
