// Stands for what Godot's source generator adds to the project's partial classes in the real build:
// the MethodName and SignalName members that src/ uses. Not compiled into bhss.csproj.
using Godot;

namespace bhss.Enemy
{
    public partial class AbstractEnemyBase
    {
        /// <summary>
        /// Godot's generated MethodName and SignalName list every method and signal and derive from
        /// the base class's; these hold only the names given and derive from nothing.
        /// </summary>
        public class MethodName
        {
            public static readonly StringName OnScreenEntered = "OnScreenEntered";
            public static readonly StringName OnScreenExited = "OnScreenExited";
        }
    }
}

namespace bhss.Enemy.Element
{
    public partial class RigidPart
    {
        public class MethodName
        {
            public static readonly StringName OnBodyEntered = "OnBodyEntered";
            public static readonly StringName OnExplosionDelayTimeout = "OnExplosionDelayTimeout";
        }
    }
}

namespace bhss.Enemy.Spawn
{
    public partial class SpawnPoint
    {
        public class SignalName
        {
            public static readonly StringName Signal_SpawnFinished = "Signal_SpawnFinished";
        }
    }
}

namespace bhss.Enemy.Weapon
{
    public partial class EnemyWeaponBase
    {
        public class MethodName
        {
            public static readonly StringName OnStageAreaEntered = "OnStageAreaEntered";
            public static readonly StringName OnStageAreaExited = "OnStageAreaExited";
        }

        public class SignalName
        {
            public static readonly StringName Signal_FiringFinished = "Signal_FiringFinished";
        }
    }
}

namespace bhss.FSM
{
    public partial class AbstractStateMachine<T>
    {
        public class SignalName
        {
            public static readonly StringName Signal_StateChanged = "Signal_StateChanged";
        }
    }
}

namespace bhss.Game
{
    public partial class Signals
    {
        public class SignalName
        {
            public static readonly StringName Signal_ShipPlaneReady = "Signal_ShipPlaneReady";
            public static readonly StringName Signal_ShootGatlingGun = "Signal_ShootGatlingGun";
        }
    }
}

namespace bhss.Ship.Weapon
{
    public partial class GatlingGun
    {
        public class MethodName
        {
            public static readonly StringName Fire = "Fire";
        }
    }
}

namespace bhss.Ship.Weapon.Bullet
{
    public partial class Bullet
    {
        public class MethodName
        {
            public static readonly StringName OnEnemyAreaEntered = "OnEnemyAreaEntered";
            public static readonly StringName OnEnemyBodyEntered = "OnEnemyBodyEntered";
            public static readonly StringName ScreenExited = "ScreenExited";
        }
    }
}

namespace bhss.Ship.Weapon.Pooling
{
    public partial class BulletPool
    {
        public class MethodName
        {
            public static readonly StringName PreWarmPool = "PreWarmPool";
        }
    }
}
