/*
 * Declares a device packet's shape: conversion to and from byte arrays, validity, timestamp,
 * addressing and a byte-list payload.
 */
using System;
using System.Collections.Generic;

namespace ZalreLin.Packets
{
    interface IDevicePacket
    {
        byte[] ToArray(bool recalculatePayloadLeght = false);
        bool ParseArray(byte[] array);
        bool IsValid { get; }
        DateTime TimeStamp { get; }

        byte Source { get; }
        byte Destination { get; }
        List<byte> Payload { get; }
        int PayloadLenght { get; }
    }
}
