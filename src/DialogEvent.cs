/*
 * Concrete UnityEvent subclass whose listeners receive a Dialog argument.
 */
using UnityEngine.Events;

public class DialogEvent : UnityEvent<Dialog> { }
