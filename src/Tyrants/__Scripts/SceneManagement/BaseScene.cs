using System;
using UnityEngine;

namespace Tyrants.SceneManagement
{
    /// <summary>Non-generic face of a scene, so a SceneContext can hold scenes of any token type.</summary>
    public abstract class BaseScene : MonoBehaviour
    {
        public abstract Type TokenType { get; }
        public abstract void Enter(SceneToken token);
        public abstract void Exit();
    }

    /// <summary>A scene shown by a SceneContext when it is given a token of type TToken.</summary>
    public abstract class BaseScene<TToken> : BaseScene where TToken : SceneToken
    {
        public override Type TokenType => typeof(TToken);
        public override void Enter(SceneToken token) => OnEnter((TToken)token);
        public override void Exit() => OnExit();

        protected virtual void OnEnter(TToken token)
        {
        }

        protected virtual void OnExit()
        {
        }
    }
}
