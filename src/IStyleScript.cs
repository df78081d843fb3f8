/*
 * Declares CStyle and CScript, which take no arguments and return nothing, so any effect lies
 * outside the call.
 */
using DataLayer;
using Domain;
using Microsoft.EntityFrameworkCore;

namespace ServiceLayer
{
    public interface IStyleScript
    {
        void CStyle();
        void CScript();
    }
}
