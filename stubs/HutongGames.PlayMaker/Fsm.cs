// Stand-in for the HutongGames.PlayMaker FSM host: actions, their variable types and attributes,
// and an Fsm that enters its actions as the host does. Written for this build from the actions' calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        public GameObject Owner;
        /// <summary>The names of the events sent, in order, so the host can read them.</summary>
        public readonly List<string> EventsSent = new List<string>();
        readonly List<FsmStateAction> actions = new List<FsmStateAction>();

        public Fsm(GameObject owner) { Owner = owner; }

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null || ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner) return Owner;
            return ownerDefault.GameObject.Value;
        }

        public void Event(FsmEvent fsmEvent) { EventsSent.Add(fsmEvent == null ? null : fsmEvent.Name); }

        /// <summary>Adds an action to the state; Reset runs as when it is added in the editor.</summary>
        public T AddAction<T>(T action) where T : FsmStateAction
        {
            action.Fsm = this;
            action.Reset();
            actions.Add(action);
            return action;
        }

        /// <summary>Enters the state: OnEnter for each action.</summary>
        public void Enter()
        {
            foreach (FsmStateAction a in actions) { a.Finished = false; a.OnEnter(); }
        }

        /// <summary>One frame: OnUpdate for each action that has not finished.</summary>
        public void Update()
        {
            foreach (FsmStateAction a in actions) if (!a.Finished) a.OnUpdate();
        }
    }

    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; internal set; }
        public bool Finished { get; internal set; }
        public void Finish() { Finished = true; }
        public virtual void Reset() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
    }

    public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption;
        public FsmGameObject GameObject;
    }

    public class FsmEvent
    {
        public string Name;
        public FsmEvent(string name) { Name = name; }
    }

    public abstract class NamedVariable
    {
        /// <summary>True when the field is left as "None" in the editor.</summary>
        public bool IsNone;
    }

    public class FsmFloat : NamedVariable
    {
        public float Value;
        public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
    }
    public class FsmInt : NamedVariable
    {
        public int Value;
        public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; }
    }
    public class FsmBool : NamedVariable
    {
        public bool Value;
        public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
    }
    public class FsmString : NamedVariable
    {
        public string Value = "";
        public static implicit operator FsmString(string value) { return new FsmString { Value = value }; }
    }
    public class FsmGameObject : NamedVariable
    {
        public GameObject Value;
        public static implicit operator FsmGameObject(GameObject value) { return new FsmGameObject { Value = value }; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute { public ActionCategoryAttribute(string category) { } }
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string text) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class CheckForComponentAttribute : Attribute { public CheckForComponentAttribute(Type type) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute { public UIHintAttribute(UIHint hint) { } }
    public enum UIHint { None, Variable }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CompoundArrayAttribute : Attribute { public CompoundArrayAttribute(string name, string firstArrayName, string secondArrayName) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HasFloatSliderAttribute : Attribute { public HasFloatSliderAttribute(float minValue, float maxValue) { } }
}
