/*
 * A reversible file system step: Execute performs it, Undo reverses it, and Description names it
 * in logs.
 */
using System;

namespace VallaBex.Commands
{
    public interface ICommand
    {
        void Execute();
        void Undo();
        String Description { get; }
    }
}
