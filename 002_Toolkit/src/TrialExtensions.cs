using System;
using Microsoft.Xna.Framework;

namespace Toolkit
{
    public static class TrialExtensions
    {
        public static void PurchaseContent(this PlayerIndex playerIndex) { throw new NotImplementedException(); }
    }
}
