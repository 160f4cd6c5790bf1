using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Alvotor.Win32
{
    /// <summary>
    /// Access control list of any securable object that NativeObjectSecurity can reach by name
    /// (e.g. ResourceType.LMShare for a network share).
    /// </summary>
    public class GeneralSecurity : NativeObjectSecurity
    {
        private const uint DACL_SECURITY_INFORMATION = 0x00000004;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern uint SetNamedSecurityInfoW(string pObjectName, int objectType, uint securityInfo,
            IntPtr psidOwner, IntPtr psidGroup, byte[] pDacl, IntPtr pSacl);

        private readonly ResourceType _resourceType;

        /// <summary>
        /// Starts with an empty access list (the object's current one is not read): Persist sets
        /// exactly the rules added here.
        /// </summary>
        public GeneralSecurity(bool isContainer, ResourceType resourceType, string name)
            : base(isContainer, resourceType)
        {
            _resourceType = resourceType;
        }

        public override Type AccessRightType { get { return typeof(int); } }
        public override Type AccessRuleType { get { return typeof(GeneralAccessRule); } }
        public override Type AuditRuleType { get { return typeof(GeneralAuditRule); } }

        public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type)
        {
            return new GeneralAccessRule(identityReference, accessMask, isInherited, inheritanceFlags, propagationFlags, type);
        }

        public override AuditRule AuditRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AuditFlags flags)
        {
            return new GeneralAuditRule(identityReference, accessMask, isInherited, inheritanceFlags, propagationFlags, flags);
        }

        public void AddAccessRule(GeneralAccessRule rule)
        {
            base.AddAccessRule(rule);
        }

        /// <summary>
        /// Writes the access list to the named object.
        /// </summary>
        public void Persist(string name)
        {
            // The DACL goes to SetNamedSecurityInfo directly (NativeObjectSecurity's own named
            // Persist is not available on every runtime).
            RawSecurityDescriptor sd = new RawSecurityDescriptor(GetSecurityDescriptorBinaryForm(), 0);
            byte[] dacl = new byte[sd.DiscretionaryAcl.BinaryLength];
            sd.DiscretionaryAcl.GetBinaryForm(dacl, 0);

            uint result = SetNamedSecurityInfoW(name, (int)_resourceType, DACL_SECURITY_INFORMATION, IntPtr.Zero, IntPtr.Zero, dacl, IntPtr.Zero);
            if (result != 0)
                throw new UnauthorizedAccessException("Unable to set the security of " + name + " (error " + result + ")");
        }
    }

    public class GeneralAccessRule : AccessRule
    {
        public GeneralAccessRule(IdentityReference identity, int accessMask, AccessControlType type)
            : base(identity, accessMask, false, InheritanceFlags.None, PropagationFlags.None, type)
        {
        }

        public GeneralAccessRule(IdentityReference identity, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags,
            PropagationFlags propagationFlags, AccessControlType type)
            : base(identity, accessMask, isInherited, inheritanceFlags, propagationFlags, type)
        {
        }
    }

    public class GeneralAuditRule : AuditRule
    {
        public GeneralAuditRule(IdentityReference identity, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags,
            PropagationFlags propagationFlags, AuditFlags flags)
            : base(identity, accessMask, isInherited, inheritanceFlags, propagationFlags, flags)
        {
        }
    }
}
