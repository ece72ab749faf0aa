<?xml version="1.0"?>
<!-- Stand-in for UWP's XAML compiler: a page's fields of its named elements. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
  <xsl:output method="text" />
  <xsl:template match="/*">
#pragma warning disable 0649
namespace <xsl:value-of select="substring-before(@x:Class, '.')" />
{
    partial class <xsl:value-of select="substring-after(@x:Class, '.')" />
    {
<xsl:for-each select="*//*[@x:Name]">        private global::Windows.UI.Xaml.Controls.<xsl:value-of select="concat(local-name(), ' ', @x:Name)" />;
</xsl:for-each>    }
}
</xsl:template>
</xsl:stylesheet>
